/*
 * Links one primary item to several secondary items on a background worker, after a single yes/no
 * confirmation. _Run reads the first secondary item's friendly name for the single-item prompt. It
 * then inserts an ItemLink through the server's ItemLinkDB for each secondary item whose pair is
 * not yet linked. Afterwards it runs two refresh actions for the primary item's row and returns
 * true. A declined prompt returns false with nothing written, and any exception is logged,
 * reported with a warning and also returns false.
 */
using System.Windows.Forms;

using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Client.Framework.BaseWorker;
using PELDEBEX.Client.Global;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Library.BaseWorker;
using PELDEBEX.Library.ClientLibrary;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;
using log4net;

namespace PELDEBEX.Library.BasePanels
{
    /// <summary>
    /// T is the row item type; each secondary item is cast to Q to read its friendly name.
    /// </summary>
    public class LinkWorker<T, Q> : AsyncWorker<LinkEventArgs<T, Q>, bool> where T : IGenericItem where Q : IBaseWorkerArgs
    {
        private static readonly ILog s_log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ctrlBaseTreeList<NewEventArgs<T>> m_treeList;

        public LinkWorker(ctrlBaseTreeList<NewEventArgs<T>> treeList)
        {
            m_treeList = treeList;
        }

        protected override bool _Run(LinkEventArgs<T, Q> param)
        {
            try
            {
                // Only the first secondary item is read here. With no elements, or with an element
                // that is not a Q, this read throws, and the catch below turns that into the
                // failure warning and false.
                var e = param.SecondaryItems.GetEnumerator();
                e.MoveNext();
                var name = ((Q)e.Current).BinaryFileFriendlyName;

                // One item gives PackageAssMsg.1 with that item's name; four items give
                // PackageAssMsg.3 with the count 4.
                if (PELDEBEXMessageBox.Show(param.SecondaryItems.Length == 1 ? Client.Language.LanguageService.GetString("PackageAssMsg.1", new object[] { Library.ClientLibrary.Entity.GetEntityName(param.SecondaryType.ToString(), true, true).ToLower(), name, Library.ClientLibrary.Entity.GetEntityName(param.PrimaryType.ToString(), true, true).ToLower(), param.PrimaryItem.BinaryFileFriendlyName }) : Client.Language.LanguageService.GetString("PackageAssMsg.3", new object[] { param.SecondaryItems.Length, Library.ClientLibrary.Entity.GetEntityName(param.SecondaryType.ToString(), true, true).ToLower(), Library.ClientLibrary.Entity.GetEntityName(param.PrimaryType.ToString(), true, true).ToLower(), param.PrimaryItem.BinaryFileFriendlyName }), param.SecondaryItems.Length == 1 ? Client.Language.LanguageService.GetString("PackageAssMsg.2") : Client.Language.LanguageService.GetString("PackageAssMsg.4"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) != DialogResult.Yes)
                    return false;

                foreach (var item in param.SecondaryItems)
                {
                    // Pairs that are already linked are skipped silently, so running again inserts
                    // only the new pairs.
                    if (!ServerProvider.Server.ItemLinkDB.Contains(param.PrimaryType, param.PrimaryItem.ItemId, param.SecondaryType, item.ItemId))
                    {
                        ItemLink l = new ItemLink();
                        l.PrimaryType = param.PrimaryType;
                        l.PrimaryId = param.PrimaryItem.ItemId;
                        l.SecondaryType = param.SecondaryType;
                        l.SecondaryId = item.ItemId;

                        // Inserts are separate calls: if one throws, the earlier links stay, later
                        // ones are not tried and the refresh actions are skipped.
                        ServerProvider.Server.ItemLinkDB.Insert(l);
                    }
                }

                // Two actions with different names both receive StandardKeys.RefreshList and new
                // args for the primary item, built for the current login user.
                Client.Framework.Actions.PerformAction<T, StandardKeys>("RefreshGroupSelectRowItem", StandardKeys.RefreshList, this, new NewEventArgs<T>(param.PrimaryItem, Client.Global.Global.LoginUserId, true));
                Client.Framework.Actions.PerformAction<T, StandardKeys>("RefreshGroupSelectRowItemForm", StandardKeys.RefreshList, this, new NewEventArgs<T>(param.PrimaryItem, Client.Global.Global.LoginUserId, true));
                return true;
            }
            catch (System.Exception ex)
            {
                // Any failure, including during the prompt or the refresh actions, ends here.
                s_log.Error("Failed to link the items", ex);
                PELDEBEXMessageBox.Show(Client.Language.LanguageService.GetString("PackageAssMsg.9"), Client.Language.LanguageService.GetString("PackageAssMsg.10"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return false;
            }
        }
    }
}

/*
 * Asks the user to confirm linking one or more secondary items to a primary item, writes a link
 * record for each secondary item that is not yet linked, and then runs the Preview action of two
 * opportunity modules for the primary item. The boolean result is true only when the user answers
 * Yes and every lookup and insert completes. Any exception is logged, shown in a warning box, and
 * turned into a false result.
 */
using Library.BasePanels; using PELDEBEX.Library.FormLibrary; using PELDEBEX.Client.Framework.Generic; using PELDEBEX.Library.BaseTreeList; using PELDEBEX.Client.Framework.BaseWorker; using System.Windows.Forms; using PELDEBEX.Client.Language; using PELDEBEX.Client.Access.Proxy; using System.Linq; using System.Collections.Specialized; using PELDEBEX.ServerCluster.Common; using PELDEBEX.Client.Framework; using PELDEBEX.Client.Global;
namespace Library.BasePanels
{
    public class LinkWorker<T, Q> : AsyncWorker<LinkEventArgs<T, Q>, bool> where T : PELDEBEX.ServerCluster.Common.IGenericItem where Q : PELDEBEX.Client.Framework.BaseWorker.IBaseWorkerArgs
    {
        private static readonly log4net.ILog m_logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ctrlBaseTreeList<NewEventArgs<T>> m_treeList;
        public LinkWorker(ctrlBaseTreeList<NewEventArgs<T>> treeList)
        {
            m_treeList = treeList;
        }

        protected override bool _Run(LinkEventArgs<T, Q> param)
        {
            try
            {
                string prompt = string.Empty;
                string caption = LanguageService.GetString("Common.Message.58");
                // More than one secondary item selects the plural text, and one or zero items
                // select the single text. Both texts get the secondary type, then the primary
                // type, as lower-case strings.
                if (param.SecondaryItems.Length > 1)
                    prompt = string.Format(LanguageService.GetString("LinkWorker.Message.Plural"), param.SecondaryType.ToString().ToLower(), param.PrimaryType.ToString().ToLower());
                else
                    prompt = string.Format(LanguageService.GetString("LinkWorker.Message.Single"), param.SecondaryType.ToString().ToLower(), param.PrimaryType.ToString().ToLower());

                DialogResult drr = PELDEBEXMessageBox.Show(prompt, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                // Any answer other than Yes returns false before the database is touched.
                if (drr != DialogResult.Yes)
                {
                    return false;
                }

                foreach (Q se in param.SecondaryItems)
                {
                    // The existence check skips pairs that are already linked, so repeating the
                    // same selection adds no duplicate links. Each item is inserted on its own, so
                    // inserts made before a failing one are not undone here.
                    if (!ServerProvider.Server.ItemLinkDB.Contains(param.PrimaryType, param.PrimaryItem.ItemId, param.SecondaryType, se.ItemId))
                    {
                        ItemLink il = new ItemLink();
                        il.PrimaryType = param.PrimaryType;
                        il.PrimaryId = param.PrimaryItem.ItemId;
                        il.SecondaryType = param.SecondaryType;
                        il.SecondaryId = se.ItemId;
                        ServerProvider.Server.ItemLinkDB.Insert(il);
                    }
                }

                // Both modules get the same kind of args: the primary item, the logged-in user id
                // and a true flag.
                PELDEBEX.Client.Framework.Actions.PerformAction<T, PELDEBEX.Client.Framework.Generic.StandardKeys>("Opportunity.Module.Preview", PELDEBEX.Client.Framework.Generic.StandardKeys.Preview, this, new NewEventArgs<T>(param.PrimaryItem, Global.LoginUserId, true));
                PELDEBEX.Client.Framework.Actions.PerformAction<T, PELDEBEX.Client.Framework.Generic.StandardKeys>("Opportunity.Module.SalePreview", PELDEBEX.Client.Framework.Generic.StandardKeys.Preview, this, new NewEventArgs<T>(param.PrimaryItem, Global.LoginUserId, true));
                return true;
            }
            catch (System.Exception ex)
            {
                // This also catches failures from the confirmation box and from the preview
                // actions, not only from the inserts.
                m_logger.Error("Failed to insert item link!", ex);
                PELDEBEXMessageBox.Show(ex.Message, LanguageService.GetString("Common.Message.14"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }

    }
}

/*
 * Links a batch of dragged items to a target entity in the background, writes the relation records
 * through the relation store, and then refreshes the tree. _Run walks the items of the request and
 * calls Associate for each one. Associate asks the user to confirm once, on the first item, and
 * builds one or two relations. It skips them if they all exist already; otherwise it inserts the
 * missing ones and queues the item. The fields m_ifConfirmLink and m_ifAssociate carry the user's
 * answer across items. m_updateList collects the linked items so the tree and listeners are told
 * once, after the loop.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using PELDEBEX.ServerCluster.Common;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Client.Framework.Default;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Library.BaseWorker;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Framework;
using PELDEBEX.Library.CommonLibrary;
using log4net;
using PELDEBEX.Library.ClientLibrary;
using System.Reflection;


namespace Library.BasePanels.Components
{
    /// <summary>
    /// Worker:关联项目
    /// 1、可以多个文件同时关联，如果是事项或是专案，则把另外的关联也一起添加上
    /// 2、如果是文件和文件夹，则只关联所关联的项
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class AssociateWorker<T> : AsyncWorker<AssociateEventArgs<T>, IList<NewEventArgs<T>>> where T : IGenericItem
    {
        #region 变量

        /// <summary>
        /// Tree that shows the linked items; it backs the lazily built handler and is the sender of
        /// the ItemUpdated event.
        /// </summary>
        private readonly ctrlBaseTreeList<NewEventArgs<T>> m_treeList;
        private TreeListHandler<NewEventArgs<T>> m_treeListHandler;
        /// <summary>
        /// Item type written as the right-hand type of every relation this worker creates.
        /// </summary>
        private ItemType m_itemType;

        private readonly IItemNewDB m_itemNewDB;
        private readonly IItemRelationDB m_itemRelationDB;

        /// <summary>
        /// Items whose relations were inserted; filled by Associate and read once at the end of
        /// _Run.
        /// </summary>
        private readonly List<NewEventArgs<T>> m_updateList = new List<NewEventArgs<T>>();

        private AssociateEventArgs<T> m_associateArgs;
        /// <summary>
        /// True until the first item has prompted, so the dialog appears once per run and not once
        /// per item.
        /// </summary>
        private bool m_ifConfirmLink;
        /// <summary>
        /// The user's answer to that prompt; once it is false, _Run stops calling Associate for the
        /// remaining items.
        /// </summary>
        private bool m_ifAssociate;

        #endregion

        #region 构造函数

        /// <summary>
        /// Uses the relation and item stores supplied by the server provider.
        /// </summary>
        public AssociateWorker(ctrlBaseTreeList<NewEventArgs<T>> treeList, ItemType itemType)
            : this(treeList, ServerProvider.Server.ItemRelationDB, ServerProvider.Server.ItemNewDB, itemType)
        {
        }

        public AssociateWorker(ctrlBaseTreeList<NewEventArgs<T>> treeList, IItemRelationDB itemRelationDB, IItemNewDB itemNewDB, ItemType itemType)
        {
            m_treeList = treeList;
            m_itemRelationDB = itemRelationDB ;
            m_itemNewDB = itemNewDB;
            m_itemType = itemType;
        }

        #endregion

        #region 主执行函数

        protected override IList<NewEventArgs<T>> _Run(AssociateEventArgs<T> param)
        {
            if (param == null)
                return new List<NewEventArgs<T>>();

            // Resetting both flags here makes every run ask for confirmation again.
            m_associateArgs = param;
            m_ifConfirmLink = true;
            m_ifAssociate = true;

            foreach (NewEventArgs<T> eArgs in m_associateArgs.Items)
            {
                if (m_ifAssociate)
                {
                    Associate(m_associateArgs.Entity, m_associateArgs.Parent, eArgs);
                }
                // Cancellation is checked after each item, so the item in progress finishes before
                // the loop stops.
                if (IfCancel)
                {
                    break;
                }
            }

            // The tree and listeners are refreshed only when at least one item was linked, and
            // then with the whole batch in a single call.
            if (m_updateList.Count != 0)
            {
                this.TreeListHandler.Update(m_updateList);

                ItemUpdatedEventArgs<NewEventArgs<T>> args = new ItemUpdatedEventArgs<NewEventArgs<T>>(m_updateList);
                ModuleInfoCollection.DefaultModule.RaiseSupportedEvent(EventKeys.ItemUpdated, m_treeList, args);
            }

            return null;
        }

        private void Associate(IEntityItem entity, IEntityItem parent, NewEventArgs<T> args)
        {
            if (m_ifConfirmLink)
            {
                m_ifConfirmLink = false;

                string str;
                string strCaption = LanguageService.GetString("Common.Message.15");
                // With several items the message carries the count; for example, three dragged
                // files give the plural text with 3. With one item it names that item instead.
                if (m_associateArgs.Items.Length > 1)
                    str = string.Format(LanguageService.GetString("DragDrop.ConfirmLinkPlural." + typeof(T).Name),
                        m_associateArgs.Items.Length,
                        Entity.GetCurrentEntityName(entity.EntityType, true, false),
                        entity.Name);
                else
                    str = string.Format(LanguageService.GetString("DragDrop.ConfirmLink." + typeof(T).Name),
                        Format.FormatSubject(args.Item.BinaryFileFriendlyName),
                        Entity.GetCurrentEntityName(entity.EntityType, true, false),
                        entity.Name);
                // Any answer other than Yes cancels this item and every later item of the run.
                if (DialogResult.Yes != PELDEBEXMessageBox.Show(str, strCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                {
                    m_ifAssociate = false;
                    return;
                }
                m_ifAssociate = true;
            }
            ItemRelation[] itemRelationArr;
            // When the parent is a sub-item, the item is linked both to that parent and to the
            // entity, so two relations are built; otherwise it is linked only to the entity.
            if (parent != null
                && parent.EntityType == EntityType.SubItem)
            {
                itemRelationArr = new[]
                {
                    new ItemRelation(parent.EntityType, parent.Id, m_itemType, args.Item.ItemId, args.ItemDirection),
                    new ItemRelation(entity.EntityType, entity.Id, m_itemType, args.Item.ItemId, args.ItemDirection)
                };
            }
            else
            {
                itemRelationArr = new[]
                {
                    new ItemRelation(entity.EntityType, entity.Id, m_itemType, args.Item.ItemId, args.ItemDirection)
                };
            }

            // Stays true only if every relation already exists; one missing relation is enough to
            // go on to the insert.
            bool isExist = true;
            try
            {
                foreach (ItemRelation itemRelation in itemRelationArr)
                {
                    if (!m_itemRelationDB.Contains(itemRelation.LeftType, itemRelation.LeftId, itemRelation.RightType, itemRelation.RightId, itemRelation.Direction))
                    {
                        isExist = false;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed lookup is reported and skips only this item; the loop in _Run moves on
                // to the next one.
                m_logger.Error("Failed to insert associate link!", ex);
                string strMessage = ex.Message;
                string strTitle = LanguageService.GetString("Common.Dialog.9");
                PELDEBEXMessageBox.Show(strMessage, strTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Every relation is already present, so the user is told and the item is not queued
            // for update.
            if (isExist)
            {
                //提示已经关联了该项
                string strMessage = string.Format(LanguageService.GetString("DragDrop.LinkExistsPrompt." + typeof(T).Name),
                    Format.FormatSubject(args.Item.BinaryFileFriendlyName),
                    Entity.GetCurrentEntityName(entity.EntityType, true, false),
                    entity.Name);
                string strTitle = LanguageService.GetString("Common.Message.14");
                PELDEBEXMessageBox.Show(strMessage, strTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else if (m_ifAssociate)
            {
                try
                {
                    foreach (ItemRelation itemRelation in itemRelationArr)
                    {
                        // Re-checked for each relation so that, when one of two relations exists,
                        // only the missing one is inserted.
                        if (!m_itemRelationDB.Contains(itemRelation.LeftType, itemRelation.LeftId, itemRelation.RightType, itemRelation.RightId, itemRelation.Direction))
                            m_itemRelationDB.Insert(itemRelation);
                    }
                }
                catch (Exception ex)
                {
                    m_logger.Error("Failed to insert itemRelation!", ex);
                    string strMessage = ex.Message;
                    string strTitle = LanguageService.GetString("Common.Message.14");
                    PELDEBEXMessageBox.Show(strMessage, strTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // Queued only after all inserts succeed, because an exception above returns before
                // this line.
                m_updateList.Add(args);
            }
        }

        #endregion

        #region 属性

        private TreeListHandler<NewEventArgs<T>> TreeListHandler
        {
            get
            {
                // The handler is built on first use and wraps the same tree list.
                return m_treeListHandler ?? (m_treeListHandler = new TreeListHandler<NewEventArgs<T>>(m_treeList));
            }
        }

        private readonly static ILog m_logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}

/*
 * Associates a batch of items with an entity on a background worker by inserting item relations,
 * and also with the entity's parent when that parent is a Part. _Run walks the items in order and
 * hands each one to Associate. On the first call, Associate asks the user once to confirm the
 * whole batch, and a No sets m_addlink false so every later item is skipped. An item whose
 * relations all exist already gets a warning; any other item has its missing relations inserted
 * and is added to m_updateList. After the loop, the collected items are pushed into the tree list
 * through the lazily built TreeListHandler and an ITEM_UPDATED event is raised for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using log4net;

using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Default.Types;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Client.Framework.BaseWorker;
using PELDEBEX.Client.Global;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Library.BaseWorker;
using PELDEBEX.Library.ClientLibrary;
using PELDEBEX.Library.CommonLibrary;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Library.BasePanels
{
    /// <summary>
    /// Takes one AssociateEventArgs&lt;T&gt; that describes the entity, its parent and the items,
    /// and is typed to return a list of item args.
    /// </summary>
    public class AssociateWorker<T> : AsyncWorker<AssociateEventArgs<T>, IList<NewEventArgs<T>>> where T : IGenericItem
    {
        private static readonly ILog s_log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ctrlBaseTreeList<NewEventArgs<T>> m_treeList;
        /// <summary>
        /// Items whose relations were inserted during a run; Associate fills it and _Run reads it
        /// once the loop ends.
        /// </summary>
        private readonly List<NewEventArgs<T>> m_updateList;
        private TreeListHandler<NewEventArgs<T>> m_treeListHandler;

        /// <summary>
        /// Used as the right-hand type of every relation this worker builds or looks up.
        /// </summary>
        private ItemType m_itemType;
        private readonly IItemNewDB m_itemNewDB;
        private readonly IItemRelationDB m_itemRelationDB;

        /// <summary>
        /// Kept so Associate can read the batch size for the confirmation text.
        /// </summary>
        private AssociateEventArgs<T> m_param;
        /// <summary>
        /// m_firsttime means the confirmation is still pending for this run; m_addlink turns false
        /// once the user declines.
        /// </summary>
        private bool m_firsttime, m_addlink;

        public AssociateWorker(ctrlBaseTreeList<NewEventArgs<T>> treeList, IItemRelationDB itemRelationDB, IItemNewDB itemNewDB, ItemType itemType)
        {
            m_updateList = new List<NewEventArgs<T>>();
            m_treeList = treeList;
            m_itemRelationDB = itemRelationDB;
            m_itemNewDB = itemNewDB;
            m_itemType = itemType;
        }

        protected override IList<NewEventArgs<T>> _Run(AssociateEventArgs<T> param)
        {
            // A null argument returns an empty list before any field is touched.
            if(param == null) return new List<NewEventArgs<T>>();
            m_param = param;

            // Both flags are reset on each run, so the prompt is shown again and the first item
            // reaches Associate.
            m_firsttime = true;
            m_addlink = true;
            foreach (NewEventArgs<T> args in m_param.Items)
            {
                if (m_addlink)
                {
                    Associate(m_param.Entity, m_param.Parent, args);
                }
                // Cancellation is checked after each item, so the item in progress always
                // completes before the loop stops.
                if (IfCancel)
                {
                    break;
                }
            }
            // The tree update and the event happen only when at least one item gained relations;
            // items that are skipped, declined or failed leave the list empty.
            if (m_updateList.Count != 0)
            {
                TreeListHandler.Update(m_updateList, true, false);
                ItemUpdatedEventArgs<NewEventArgs<T>> eventArgs = new ItemUpdatedEventArgs<NewEventArgs<T>>(m_updateList, ItemUpdatedType.NewItem);
                ModuleInfoCollection.DefaultModule.RaiseSupportedEvent(StandardModule.ITEM_UPDATED, m_treeList, eventArgs);
            }

            return null;
        }

        private void Associate(IEntityItem entity, IEntityItem parent, NewEventArgs<T> args)
        {
            // For one item the prompt names it (PackageAssMsg.1); for, say, three items it shows
            // the count 3 (PackageAssMsg.3). Both messages take the item type label from the first
            // item.
            if (m_firsttime)
            {
                m_firsttime = false;
                if (PELDEBEXMessageBox.Show(m_param.Items.Length == 1 ? Client.Language.LanguageService.GetString("PackageAssMsg.1", new object[] { Entity.GetEntityName(args.Item.ItemType.ToString(), true, true).ToLower(), Format.FormatSubject(args.Item.BinaryFileFriendlyName), Entity.GetEntityName(entity.EntityType, true, true).ToLower(), entity.Name }) : Client.Language.LanguageService.GetString("PackageAssMsg.3", new object[] { m_param.Items.Length, Entity.GetEntityName(args.Item.ItemType.ToString(), true, true).ToLower(), Entity.GetEntityName(entity.EntityType, true, true).ToLower(), entity.Name }), m_param.Items.Length == 1 ? Client.Language.LanguageService.GetString("PackageAssMsg.2") : Client.Language.LanguageService.GetString("PackageAssMsg.4"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Yes)
                {
                    m_addlink = false;  // need to return when user say no.
                    return;
                }
                m_addlink = true;
            }

            // ItemRelation for primary item and itself.
            ItemRelation[] itemRelations;
            // With a Part parent the item is linked to both the parent and the entity, giving two
            // relations; otherwise only the entity link is built.
            if (parent != null && parent.EntityType == EntityType.Part)
            {
                itemRelations = new[] {
                        new ItemRelation(parent.EntityType, parent.Id, m_itemType, args.Item.ItemId, args.ItemDirection),
                        new ItemRelation(entity.EntityType, entity.Id, m_itemType, args.Item.ItemId, args.ItemDirection)
                    };
            }
            else
            {
                itemRelations = new[] { new ItemRelation(entity.EntityType, entity.Id, m_itemType, args.Item.ItemId, args.ItemDirection) };
            }

            // Starts true and turns false at the first missing relation, so an item counts as
            // already associated only when every one of its relations exists.
            bool ifExist = true;
            try
            {
                foreach (ItemRelation itemRelation in itemRelations)
                {
                    if (!m_itemRelationDB.Contains(itemRelation.LeftType, itemRelation.LeftId, itemRelation.RightType, itemRelation.RightId, itemRelation.Direction))
                    {
                        ifExist = false;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed lookup logs, warns and skips only this item; later items are still
                // processed.
                s_log.Error("ItemRelation.Contains()", ex);
                PELDEBEXMessageBox.Show(Client.Language.LanguageService.GetString("PackageAssMsg.5"), Client.Language.LanguageService.GetString("PackageAssMsg.6"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }
            if (ifExist)
            {
                PELDEBEXMessageBox.Show(Client.Language.LanguageService.GetString("PackageAssMsg.7", new object[] { Entity.GetEntityName(args.Item.ItemType.ToString(), true, true).ToLower(), Format.FormatSubject(args.Item.BinaryFileFriendlyName), Entity.GetEntityName(entity.EntityType, true, true).ToLower(), entity.Name }), Client.Language.LanguageService.GetString("PackageAssMsg.8"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
            else if (m_addlink)
            {
                try
                {
                    foreach (ItemRelation itemRelation in itemRelations)
                    {
                        // Each relation is checked again so only the missing ones are written; for
                        // example, when the parent link already exists, only the entity link is
                        // inserted.
                        if (!m_itemRelationDB.Contains(itemRelation.LeftType, itemRelation.LeftId, itemRelation.RightType, itemRelation.RightId, itemRelation.Direction))
                            m_itemRelationDB.Insert(itemRelation);
                    }
                }
                catch (Exception ex)
                {
                    // A failed insert keeps the item out of m_updateList, while relations inserted
                    // before the failure stay written.
                    s_log.Error("ItemRelation.Insert()", ex);
                    PELDEBEXMessageBox.Show(Client.Language.LanguageService.GetString("PackageAssMsg.9"), Client.Language.LanguageService.GetString("PackageAssMsg.10"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    return;
                }
                m_updateList.Add(args);
            }
        }

        /// <summary>
        /// Built from m_treeList on first use and reused afterwards.
        /// </summary>
        private TreeListHandler<NewEventArgs<T>> TreeListHandler
        {
            get { return m_treeListHandler ?? (m_treeListHandler = new TreeListHandler<NewEventArgs<T>>(m_treeList)); }
        }

    }
}

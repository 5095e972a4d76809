/*
 * Moves binary items in a tree list to another entity by building on the shared base move worker.
 * It supplies the duplicate-entry and confirm-move messages and the relations to save, and it
 * creates the tree list handler on first use. Every hook reads m_associateArgs, which the base
 * class holds, for the move target and optional parent.
 */
using System;
using System.Text;

using PELDEBEX.ServerCluster.Common;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.ClientLibrary;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Library.BaseWorker;
using PELDEBEX.Client.Framework.Generic;

namespace PELDEBEX.Library.BasePanels
{
    public class MoveWorker<T> : Base.ListPanel.BaseMoveWorker<DragItem<T>, NewEventArgs<T>> where T : IGenericItem
    {
        public MoveWorker(ctrlBaseTreeList<NewEventArgs<T>> treeList) : base(treeList) { }


        protected override string GetDuplicateString(NewEventArgs<T> args)
        {
            // Message arguments in order: the item's type as a lowercased entity name, the item's
            // friendly name, the target's entity type lowercased, then the target's name.
            return LanguageService.GetString(Constants.MsgDuplicateMoveEntry, args.Item.ItemType.ToString().GetEntityName(true, true).ToLower(),
                                  args.Item.BinaryFileFriendlyName,
                                  m_associateArgs.MoveToEntity.EntityType.GetEntityName(true, true).ToLower(),
                                  m_associateArgs.MoveToEntity.Name);
        }


        /// <summary>
        /// Fills the same four arguments as GetDuplicateString, but into the confirm-move message.
        /// </summary>
        protected override string GetConfirmMoveString(NewEventArgs<T> args)
        {
            return LanguageService.GetString(Constants.MsgConfirmMoveItem, args.Item.ItemType.ToString().GetEntityName(true, true).ToLower(),
                                  args.Item.BinaryFileFriendlyName,
                                  m_associateArgs.MoveToEntity.EntityType.GetEntityName(true, true).ToLower(),
                                  m_associateArgs.MoveToEntity.Name);
        }


        protected override ItemRelation[] GetRelations(NewEventArgs<T> args)
        {
            ItemRelation[] relations;
            // A Hardware parent gets a relation of its own to the binary item, written before the
            // relation to the move target. Any other parent, or no parent at all, yields only the
            // target relation.
            if (m_associateArgs.Parent != null &&
                m_associateArgs.Parent.EntityType == EntityType.Hardware)
            {
                relations = new ItemRelation[]{
                            new ItemRelation(m_associateArgs.Parent.EntityType, m_associateArgs.Parent.Id,
                                             ItemType.Binary, args.Item.ItemId, args.ItemDirection),
                            new ItemRelation(m_associateArgs.MoveToEntity.EntityType, m_associateArgs.MoveToEntity.Id,
                                             ItemType.Binary, args.Item.ItemId, args.ItemDirection)
            };
            }
            else
            {
                relations = new ItemRelation[]{
                            new ItemRelation(m_associateArgs.MoveToEntity.EntityType, m_associateArgs.MoveToEntity.Id,
                                             ItemType.Binary, args.Item.ItemId, args.ItemDirection)
            };
            }
            return relations;
        }


        protected override TreeListHandler<NewEventArgs<T>> TreeListHandler
        {
            get
            {
                // Built on first access and then reused, so every caller shares one handler bound
                // to m_treeList.
                if (m_treeListHandler == null)
                    m_treeListHandler = new TreeListHandler<NewEventArgs<T>>(m_treeList);

                return m_treeListHandler;
            }
        }
    }
}

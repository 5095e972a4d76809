/*
 * Move worker that builds the prompts and relation records used when dragged items are moved to
 * another entity. The base class supplies the associate args and the tree list, and this class
 * turns them into localized messages and the new item relations.
 */
using Library.BasePanels.Components;
using PELDEBEX.Client.Framework.Generic; using PELDEBEX.Library.BaseTreeList; using System.Collections.Generic; using PELDEBEX.ServerCluster.Common; using PELDEBEX.Library.BaseWorker; using PELDEBEX.Client.Language; using PELDEBEX.Library.ClientLibrary;

namespace Library.BasePanels.Components
{
    public class MoveWorker<T> : Base.ListPanel.BaseMoveWorker<DragItem<T>, NewEventArgs<T>> where T : IGenericItem
    {
        public MoveWorker(ctrlBaseTreeList<NewEventArgs<T>> treeList) : base(treeList) {}

        #region 抽象方法实现
        protected override string GetDuplicateString(NewEventArgs<T> args)
        {
            // The resource key ends with the item type's name, so a type named Order reads
            // "DragDrop.LinkExistsPrompt.Order". Each T needs its own text.
            string itemName = typeof(T).Name;
            // The format gets the item's friendly file name, the target entity's type name, and
            // the target entity's name.
            return string.Format(LanguageService.GetString("DragDrop.LinkExistsPrompt." + itemName), args.Item.BinaryFileFriendlyName, Entity.GetCurrentEntityName(this.m_associateArgs.MoveToEntity.EntityType, true, false), this.m_associateArgs.MoveToEntity.Name);
        }

        protected override string GetConfirmMoveString(NewEventArgs<T> args)
        {
            string itemName = typeof(T).Name;
            return string.Format(LanguageService.GetString("DragDrop.ConfirmMovePrompt." + itemName), args.Item.BinaryFileFriendlyName, Entity.GetCurrentEntityName(this.m_associateArgs.MoveToEntity.EntityType, true, false), this.m_associateArgs.MoveToEntity.Name);
        }

        protected override ItemRelation[] GetRelations(NewEventArgs<T> args)
        {
            ItemRelation[] relations;
            // When the parent is a Sale, two relations are built: one to the Sale and one to the
            // target entity. Otherwise only the target gets a relation. Every relation uses
            // ItemType.OpenOrder, whatever T is, together with the item's direction.
            if (m_associateArgs.Parent != null && m_associateArgs.Parent.EntityType == EntityType.Sale)
            {
                relations = new ItemRelation[2];
                relations[0] = new ItemRelation(m_associateArgs.Parent.EntityType, m_associateArgs.Parent.Id, ItemType.OpenOrder, args.Item.ItemId, args.ItemDirection);
                relations[1] = new ItemRelation(m_associateArgs.MoveToEntity.EntityType, m_associateArgs.MoveToEntity.Id, ItemType.OpenOrder, args.Item.ItemId, args.ItemDirection);
            }
            else
            {
                relations = new ItemRelation[1];
                relations[0] = new ItemRelation(m_associateArgs.MoveToEntity.EntityType, m_associateArgs.MoveToEntity.Id, ItemType.OpenOrder, args.Item.ItemId, args.ItemDirection);
            }

            return relations;
        }

        protected override TreeListHandler<NewEventArgs<T>> TreeListHandler
        {
            get
            {
                // The handler is created on first use and then reused for the life of the worker.
                if (m_treeListHandler == null) m_treeListHandler = new TreeListHandler<NewEventArgs<T>>(this.m_treeList);
                return m_treeListHandler;
            }
        }
        #endregion
    }
}

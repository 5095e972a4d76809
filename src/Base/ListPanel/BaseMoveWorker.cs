using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.BaseWorker;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Common;

namespace Base.ListPanel
{
    /// <summary>
    /// Moves dragged items to an entity: for each item, warns when its relations are all there already, else asks,
    /// then drops the item's relation to the entity it was dragged from and inserts its new relations.
    /// </summary>
    public abstract class BaseMoveWorker<TDrag, TArgs> : AsyncWorker<MoveEventArgs<TDrag, TArgs>, IList<TArgs>> where TArgs : IBaseWorkerArgs
    {
        protected ctrlBaseTreeList<TArgs> m_treeList;
        protected TreeListHandler<TArgs> m_treeListHandler;
        protected MoveEventArgs<TDrag, TArgs> m_associateArgs;

        protected BaseMoveWorker(ctrlBaseTreeList<TArgs> treeList)
        {
            m_treeList = treeList;
        }

        /// <summary>
        /// warning: the item is there already
        /// </summary>
        protected abstract string GetDuplicateString(TArgs args);

        /// <summary>
        /// question: move the item?
        /// </summary>
        protected abstract string GetConfirmMoveString(TArgs args);

        /// <summary>
        /// the relations the item gets
        /// </summary>
        protected abstract ItemRelation[] GetRelations(TArgs args);

        protected abstract TreeListHandler<TArgs> TreeListHandler { get; }

        protected override IList<TArgs> _Run(MoveEventArgs<TDrag, TArgs> param)
        {
            m_associateArgs = param;
            IItemRelationDB relationDB = ServerProvider.Server.ItemRelationDB;
            IDragItem dragItem = param.DragItem as IDragItem;
            EntityBase fromEntity = dragItem == null ? null : dragItem.FromEntity;
            string caption = LanguageService.GetString("DragDrop.Move.Caption");

            List<TArgs> moved = new List<TArgs>();
            foreach (TArgs args in param.Items)
            {
                if (IfCancel)
                    break;

                ItemRelation[] relations = GetRelations(args);
                if (relations.All(r => relationDB.Contains(r.LeftType, r.LeftId, r.RightType, r.RightId, r.Direction)))
                {
                    PELDEBEXMessageBox.Show(GetDuplicateString(args), caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    continue;
                }
                if (PELDEBEXMessageBox.Show(GetConfirmMoveString(args), caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    continue;

                ItemRelation relation = relations[relations.Length - 1];
                if (fromEntity != null)
                    relationDB.Delete(new ItemRelation(fromEntity.EntityType, fromEntity.Id, relation.RightType, relation.RightId, relation.Direction));
                foreach (ItemRelation newRelation in relations.Where(r => !relationDB.Contains(r.LeftType, r.LeftId, r.RightType, r.RightId, r.Direction)))
                    relationDB.Insert(newRelation);
                moved.Add(args);
            }
            return moved;
        }

        /// <summary>
        /// shows the moved items in the list
        /// </summary>
        protected override IList<TArgs> _RunAfter(IList<TArgs> ret)
        {
            TreeListHandler.Update(ret);
            return base._RunAfter(ret);
        }
    }
}

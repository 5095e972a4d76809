/*
 * Remove worker for list items of type T that stores the tree list and item type. All remove
 * behaviour is inherited.
 */
using PELDEBEX.Client.Framework.Generic; using PELDEBEX.Library.BaseTreeList; using PELDEBEX.ServerCluster.Common; using PELDEBEX.Library.BaseWorker;
namespace Library.BasePanels.Components
{
    public class RemoveWorker<T> : PELDEBEX.Library.BaseWorker.RemoveWorker<NewEventArgs<T>> where T : IGenericItem
    {
        public RemoveWorker(ctrlBaseTreeList<NewEventArgs<T>> treeList, ItemType itemType)
        {
            m_treeList = treeList;
            m_itemType = itemType;
        }
    }
}

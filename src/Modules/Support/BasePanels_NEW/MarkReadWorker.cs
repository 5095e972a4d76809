/*
 * Binds the base mark-read worker to NewEventArgs<T> rows and supplies only the tree list and item
 * type, stored in its inherited fields.
 */
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Library.BaseWorker;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Library.BasePanels
{
    public class MarkReadWorker<T> : PELDEBEX.Library.BaseWorker.MarkReadWorker<NewEventArgs<T>> where T : IGenericItem
    {
        public MarkReadWorker(ctrlBaseTreeList<NewEventArgs<T>> treeList, ItemType itemType)
        {
            m_treeList = treeList;
            m_itemType = itemType;
        }
    }
}

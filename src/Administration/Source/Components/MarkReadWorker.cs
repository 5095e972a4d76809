/*
 * Binds the shared read-marking worker to a given tree list and item type, for items wrapped in
 * NewEventArgs.
 */
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.ServerCluster.Common;

namespace Library.BasePanels.Components
{
    /// <summary>
    ///  已读-异步
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class MarkReadWorker<T> : PELDEBEX.Library.BaseWorker.MarkReadWorker<NewEventArgs<T>>
        where T : IGenericItem
    {
        public MarkReadWorker(ctrlBaseTreeList<NewEventArgs<T>> treeList, ItemType itemType)
        {
            // Sets the inherited fields that the base worker uses.
            m_treeList = treeList;
            m_itemType = itemType;
        }
    }
}

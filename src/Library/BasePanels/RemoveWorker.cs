/*
 * Adapts the base remove worker to typed items, adding only a constructor that stores the tree
 * list and item type.
 */
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Library.BaseWorker;
using PELDEBEX.Client.Framework.Generic;

namespace PELDEBEX.Library.BasePanels
{
    public class RemoveWorker<T> : Library.BaseWorker.RemoveWorker<NewEventArgs<T>> where T : IGenericItem {
        public RemoveWorker(ctrlBaseTreeList<NewEventArgs<T>> treeList, ItemType itemType) {

            m_treeList = treeList;
            m_itemType = itemType;
        }
    }
}

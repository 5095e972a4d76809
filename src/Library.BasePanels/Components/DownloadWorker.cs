/*
 * Download worker for list items of type T that stores the tree list, item type and database it is
 * given. Download returns an empty string and cancelling does nothing.
 */
using PELDEBEX.Client.Framework.Generic; using PELDEBEX.Library.BaseTreeList; using PELDEBEX.Client.Access.Proxy; using PELDEBEX.ServerCluster.Common; using PELDEBEX.Library.BaseWorker;

namespace Library.BasePanels.Components
{
    public class DownloadWorker<T> : PELDEBEX.Library.BaseWorker.DownloadWorker<NewEventArgs<T>> where T : IGenericItem
    {
        private IBaseDB<T> m_itemDB;
        public DownloadWorker(ctrlBaseTreeList<NewEventArgs<T>> treeList, IBaseDB<T> itemDB, ItemType itemType)
        {
            this.m_treeList = treeList;
            this.m_itemType = itemType;
            this.m_itemDB = itemDB;
        }

        protected override string Download(NewEventArgs<T> args, bool ifRaiseProgress)
        {
            return "";
        }

        void m_itemDB_OnProgress(object sender, FileTransferEventArgs args)
        {
            // Passes the transferred and total byte counts, with the message, on to the worker's
            // own progress report.
            OnWorkerProgress(args.BytesTransferred, args.BytesTotal, args.Message);
        }

        protected override void CancelDownload()
        {
        }
    }
}

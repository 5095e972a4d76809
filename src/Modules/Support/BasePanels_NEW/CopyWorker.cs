/*
 * Adapts the base copy worker to NewEventArgs<T> rows. Here the download step returns an empty
 * string and cancelling does nothing. The selected rows are handed on as a drag-and-drop
 * DataObject that carries the module name and the source entity. The constructor fills the
 * inherited m_treeList and m_itemType fields.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Library.BaseWorker;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Client.Framework.DragDrop;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Library.BasePanels
{
    public class CopyWorker<T> : PELDEBEX.Library.BaseWorker.CopyWorker<NewEventArgs<T>> where T : IGenericItem
    {
        private readonly IBaseDB<T> m_itemDB;
        private string m_module;
        private EntityBase m_fromEntity = null;

        public CopyWorker(ctrlBaseTreeList<NewEventArgs<T>> treeList, IBaseDB<T> itemDB, ItemType itemType, EntityBase fromEntity, string module)
            : base()
        {
            m_treeList = treeList;
            m_itemDB = itemDB;
            m_itemType = itemType;
            m_module = module;
            m_fromEntity = fromEntity;
        }

        /// <summary>
        /// Returns an empty string for every item, whatever the progress flag.
        /// </summary>
        protected override string Download(NewEventArgs<T> args, bool ifRaiseProgress)
        {
            return "";
        }

        private void FileTransferHandler(object sender, FileTransferEventArgs e)
        {
            // Forwards the bytes transferred, the total and the message as worker progress.
            OnWorkerProgress(e.BytesTransferred, e.BytesTotal, e.Message);
        }

        protected override void CancelDownload()
        {
        }

        protected override DataObject GetDragObj(IList<NewEventArgs<T>> args)
        {
            // Copies the rows into an array, keeping their order.
            NewEventArgs<T>[] items = new NewEventArgs<T>[args.Count];
            for (int i = 0; i < args.Count; i++)
                items[i] = args[i];
            var dragItem = new DragItem<T>(m_module, items, m_fromEntity, DragDropAction.Drop);

            var dataObj = new System.Windows.Forms.DataObject();
            // The DragItem<T> type serves as the data format, so a drop target reads the item back
            // with GetData(typeof(DragItem<T>)).
            dataObj.SetData(typeof(DragItem<T>), dragItem);
            return dataObj;
        }

    }

}

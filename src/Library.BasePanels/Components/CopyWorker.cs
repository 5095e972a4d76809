/*
 * Copy worker that packs the selected list args into a DragItem marked as a Copy from the source
 * entity and wraps it in a DataObject. Download returns an empty string and CancelDownload does
 * nothing, so the work of a copy consists of building this drag object. The treeList, item type
 * and module are stored in the fields the copy is built from.
 */
using PELDEBEX.Client.Framework; using PELDEBEX.Client.Framework.Generic; using PELDEBEX.Library.BaseTreeList; using PELDEBEX.Client.Access.Proxy; using System.Collections.Generic; using PELDEBEX.Library.BaseWorker; using System.IO; using System.Windows.Forms; using PELDEBEX.ServerCluster.Common;
namespace Library.BasePanels.Components
{
    public class CopyWorker<T> : PELDEBEX.Library.BaseWorker.CopyWorker<NewEventArgs<T>> where T : IGenericItem
    {
        private readonly IBaseDB<T> m_itemDB;
        private string m_module;
        private EntityBase m_fromEntity = null;
        public CopyWorker(ctrlBaseTreeList<NewEventArgs<T>> treeList, IBaseDB<T> itemDB, ItemType itemType, EntityBase fromEntity, string module)
        {
            m_treeList = treeList;
            this.m_itemDB = itemDB;
            this.m_itemType = itemType;
            this.m_module = module;
            this.m_fromEntity = fromEntity;
        }

        protected override string Download(NewEventArgs<T> args, bool ifRaiseProgress)
        {
            return "";
        }

        void m_itemDB_OnProgress(object sender, FileTransferEventArgs args)
        {
            OnWorkerProgress(args.BytesTransferred, args.BytesTotal, args.Message);
        }

        protected override void CancelDownload()
        {
        }

        protected override DataObject GetDragObj(IList<NewEventArgs<T>> args)
        {
            // The args are copied into an array because the DragItem constructor takes an array.
            NewEventArgs<T>[] nea = new NewEventArgs<T>[args.Count];
            for (int i = 0; i < args.Count; i++)
                nea[i] = args[i];
            DragItem<T> di = new DragItem<T>(this.m_module, nea, m_fromEntity, CopyType.Copy);
            DataObject dataObject = new DataObject();
            // The data is keyed by the DragItem type, which matches the DragItem drop
            // registrations made in BaseListPanel.
            dataObject.SetData(typeof(DragItem<T>), di);
            return dataObject;
        }
    }
}

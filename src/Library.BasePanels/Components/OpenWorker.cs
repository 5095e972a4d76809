/*
 * Worker that runs the base download and then opens each item through the configured module. It is
 * built on the download worker, but Download returns an empty string and cancelling does nothing,
 * so its effect comes from _RunAfter. That method gets or creates the module named at construction
 * and performs Open on every arg.
 */
using PELDEBEX.Client.Framework; using PELDEBEX.Client.Framework.Generic; using PELDEBEX.Library.BaseTreeList; using System.Collections.Generic; using PELDEBEX.Client.Access.Proxy; using PELDEBEX.ServerCluster.Common; using PELDEBEX.Library.BaseWorker; using System.Linq;
namespace Library.BasePanels.Components
{
    public class OpenWorker<T> : PELDEBEX.Library.BaseWorker.DownloadWorker<NewEventArgs<T>> where T : IGenericItem
    {
        private IBaseDB<T> m_itemDB;
        private string m_module;
        public OpenWorker(ctrlBaseTreeList<NewEventArgs<T>> treeList, IBaseDB<T> database, ItemType itemType, string module)
        {
            m_treeList = treeList;
            m_itemType = itemType;
            m_itemDB = database;
            m_module = module;
        }

        protected override IList<NewEventArgs<T>> _Run(IList<NewEventArgs<T>> downloadArgs)
        {
            return base._Run(downloadArgs);
        }

        int CheckOut(int noteItemId)
        {
            return 0;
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

        protected override IList<NewEventArgs<T>> _RunAfter(IList<NewEventArgs<T>> param)
        {
            // The module's primary instance is used if one exists, and otherwise a new one is
            // created through CreateModule with true.
            IModule module = ModuleInfoCollection.InstanceOf()[this.m_module].PrimaryModule;
            if (module == null)
                module = ModuleInfoCollection.InstanceOf()[this.m_module].CreateModule(true);
            // Open is performed once per arg, in list order, before the base after-run step.
            foreach (NewEventArgs<T> args in param)
                module.PerformAction<T, StandardKeys>(StandardKeys.Open, this, args);

            return base._RunAfter(param);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.BaseWorker;
using PELDEBEX.Client.Framework.Default;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Library.BaseWorker
{
    /// <summary>
    /// loads the items of a list and puts them into the host's list
    /// </summary>
    public abstract class LoadWorker<TArgs> : AsyncWorker<bool, IList<TArgs>> where TArgs : IBaseWorkerArgs
    {
        protected ItemType m_itemType;

        protected ITreeListHost<TArgs> Host { get; set; }

        protected ctrlBaseTreeList<TArgs> TreeList
        {
            get { return Host.TreeList; }
        }

        /// <summary>
        /// reads the items changed since fromTimestamp
        /// </summary>
        protected abstract IList<TArgs> LoadDB(DateTime fromTimestamp);

        protected override IList<TArgs> _Run(bool isInitial)
        {
            return LoadDB(Constants.SqlMinimumDateTime);
        }

        /// <summary>
        /// puts the items into the list, replacing the rows of the same items
        /// </summary>
        protected override IList<TArgs> _RunAfter(IList<TArgs> ret)
        {
            if (ret != null)
                TreeList.AddArgsRange(ret);
            return base._RunAfter(ret);
        }
    }

    /// <summary>
    /// gets the files of items
    /// </summary>
    public abstract class DownloadWorker<TArgs> : AsyncWorker<IList<TArgs>, IList<TArgs>> where TArgs : IBaseWorkerArgs
    {
        protected ctrlBaseTreeList<TArgs> m_treeList;
        protected ItemType m_itemType;

        /// <summary>
        /// gets the item's file, returns its local path (empty: no file)
        /// </summary>
        protected abstract string Download(TArgs args, bool ifRaiseProgress);

        protected abstract void CancelDownload();

        protected override IList<TArgs> _Run(IList<TArgs> param)
        {
            List<TArgs> ret = new List<TArgs>();
            foreach (TArgs args in param)
            {
                if (IfCancel)
                {
                    CancelDownload();
                    break;
                }

                string path = Download(args, true);
                if (!string.IsNullOrEmpty(path))
                    args.BinaryFilePath = path;
                ret.Add(args);
            }
            return ret;
        }
    }

    /// <summary>
    /// gets the files of items and puts the items on the clipboard
    /// </summary>
    public abstract class CopyWorker<TArgs> : DownloadWorker<TArgs> where TArgs : IBaseWorkerArgs
    {
        /// <summary>
        /// the data object that carries the items
        /// </summary>
        protected abstract DataObject GetDragObj(IList<TArgs> args);

        protected override IList<TArgs> _RunAfter(IList<TArgs> ret)
        {
            Clipboard.SetDataObject(GetDragObj(ret), true);
            return base._RunAfter(ret);
        }
    }

    /// <summary>
    /// deletes items on the server and removes their rows
    /// </summary>
    public class RemoveWorker<TArgs> : AsyncWorker<IList<TArgs>, IList<TArgs>> where TArgs : IBaseWorkerArgs
    {
        protected ctrlBaseTreeList<TArgs> m_treeList;
        protected ItemType m_itemType;

        protected override IList<TArgs> _Run(IList<TArgs> param)
        {
            foreach (TArgs args in param)
                ServerProvider.Server.DeleteItem(m_itemType, args.ItemId);
            return param;
        }

        protected override IList<TArgs> _RunAfter(IList<TArgs> ret)
        {
            foreach (TArgs args in ret)
                m_treeList.RemoveArgs(args);
            return base._RunAfter(ret);
        }
    }

    /// <summary>
    /// marks unread items read for the login user and updates their rows and the unread count
    /// </summary>
    public class MarkReadWorker<TArgs> : AsyncWorker<IList<TArgs>, IList<TArgs>> where TArgs : IBaseWorkerArgs
    {
        protected ctrlBaseTreeList<TArgs> m_treeList;
        protected ItemType m_itemType;

        /// <summary>
        /// marks the unread ones, returns them
        /// </summary>
        protected override IList<TArgs> _Run(IList<TArgs> param)
        {
            IItemNewDB itemNewDB = ServerProvider.Server.ItemNewDB;
            int userId = PELDEBEX.Client.Global.Global.LoginUserId;

            List<TArgs> read = param.Where(a => itemNewDB.IsNew(m_itemType, a.ItemId, userId)).ToList();
            foreach (TArgs args in read)
                itemNewDB.MarkRead(m_itemType, args.ItemId, userId);
            return read;
        }

        protected override IList<TArgs> _RunAfter(IList<TArgs> ret)
        {
            if (ret.Count > 0)
            {
                foreach (TArgs args in ret)
                    m_treeList.UpdateArgs(args, false, true);
                new CountWorker<TArgs>(m_itemType, m_treeList).ResetCount();
            }
            return base._RunAfter(ret);
        }
    }

    /// <summary>
    /// publishes the number of unread items of a list
    /// </summary>
    public class CountWorker<TArgs> where TArgs : IBaseWorkerArgs
    {
        private readonly ItemType m_itemType;
        private readonly ctrlBaseTreeList<TArgs> m_treeList;

        public CountWorker(ItemType itemType, ctrlBaseTreeList<TArgs> treeList)
        {
            m_itemType = itemType;
            m_treeList = treeList;
        }

        /// <summary>
        /// counts the unread items of the list and raises EventKeys.UnreadCount
        /// </summary>
        public void ResetCount()
        {
            IItemNewDB itemNewDB = ServerProvider.Server.ItemNewDB;
            int userId = PELDEBEX.Client.Global.Global.LoginUserId;

            int count = m_treeList.AllArgs.Count(a => itemNewDB.IsNew(m_itemType, a.ItemId, userId));
            ModuleInfoCollection.DefaultModule.RaiseSupportedEvent(EventKeys.UnreadCount, m_treeList, new UnreadCountEventArgs(m_itemType, count));
        }
    }
}

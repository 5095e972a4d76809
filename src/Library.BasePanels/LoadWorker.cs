/*
 * Loader that reads items of type T for the logged-in user from the given database and wraps each
 * one in list args. QueryWorker builds on it.
 */
using PELDEBEX.Client.Access.Proxy; using PELDEBEX.Client.Framework; using PELDEBEX.Client.Framework.Generic; using PELDEBEX.Library.BaseTreeList; using System.Collections.Generic; using PELDEBEX.Library.BaseWorker; using PELDEBEX.Client.Global; using PELDEBEX.ServerCluster.Common; using System; using System.Linq;
namespace Library.BasePanels
{
    public class LoadWorker<T> : PELDEBEX.Library.BaseWorker.LoadWorker<NewEventArgs<T>> where T : IGenericItem
    {
        protected readonly IBaseDB<T> m_itemDB;
        public LoadWorker(ITreeListHost<NewEventArgs<T>> host, IBaseDB<T> itemDB, ItemType itemType)
        {
            this.Host = host;
            this.m_itemDB = itemDB;
            this.m_itemType = itemType;
        }
        protected override IList<NewEventArgs<T>> LoadDB(DateTime fromTimestamp)
        {
            // Only items with a timestamp from fromTimestamp onward are meant to be read.
            // QueryWorker passes the minimum SQL date-time to get all of them.
            IList<T> items = m_itemDB.ReadAll(Global.LoginUserId, fromTimestamp);
            return items.Select(t => GetArgs(t)).ToList();
        }


        public virtual NewEventArgs<T> GetArgs(T item)
        {
            // Each arg carries the item, the logged-in user id, the item's known flag, true, and
            // the item's timestamp. It is virtual so that subclasses can build different args.
            return new NewEventArgs<T>(item, Global.LoginUserId, item.IsKnown, true, item.ItemTimestamp);
        }

    }
}

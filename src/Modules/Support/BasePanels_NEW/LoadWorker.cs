/*
 * Reads the current login user's items of one type that changed since a timestamp, and wraps each
 * item in NewEventArgs<T> for the tree list host. The constructor sets the inherited Host and
 * m_itemType fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Global;
using PELDEBEX.Library.BaseWorker;
namespace PELDEBEX.Library.BasePanels
{
    using Client.Framework;
    public class LoadWorker<T> : PELDEBEX.Library.BaseWorker.LoadWorker<NewEventArgs<T>> where T : IGenericItem
    {
        protected readonly IBaseDB<T> m_itemDB;

        public QueryParam QueryParam { get; set; }

        public LoadWorker(ITreeListHost<NewEventArgs<T>> host, IBaseDB<T> itemDB, ItemType itemType)
            : base()
        {
            base.Host = host;
            m_itemDB = itemDB;
            m_itemType = itemType;
        }

        protected override IList<NewEventArgs<T>> LoadDB(DateTime fromTimestamp)
        {
            IList<T> items = m_itemDB.ReadAll(Global.LoginUserId, fromTimestamp);
            // Keeps the order returned by ReadAll, one args object per item.
            return items.Select(item => GetArgs(item)).ToList();
        }

        /// <summary>
        /// Virtual so a subclass can change the wrapping; this version passes the item's IsKnown
        /// flag and ItemTimestamp.
        /// </summary>
        public virtual NewEventArgs<T> GetArgs(T item)
        {
            return new NewEventArgs<T>(item, Global.LoginUserId, item.IsKnown, true, item.ItemTimestamp);
        }
    }
}

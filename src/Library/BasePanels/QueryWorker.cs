/*
 * Reloads every item of one item type into the tree list through LoadWorker's database access. Any
 * run after the first clears the tree list before loading, so the old rows are replaced, not
 * merged.
 */
using System.Collections.Generic;
using log4net;

using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.ClientLibrary;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Library.BasePanels
{
    public class QueryWorker<T> : LoadWorker<T> where T : IGenericItem
    {
        public QueryWorker(ITreeListHost<NewEventArgs<T>> host, IBaseDB<T> itemDB, ItemType itemType) : base(host, itemDB, itemType) 
        {
            m_log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        }

        protected override IList<NewEventArgs<T>> _Run(bool isInitial)
        {
            m_log.DebugFormat("Query all items of {0}", m_itemType);
            if (!isInitial)
                TreeList.ResetAll();
            // Passes the minimum SQL date to LoadDB, matching the "all items" log line above.
            IList<NewEventArgs<T>> list = LoadDB(Constants.SqlMinimumDateTime);
            // A null or empty result returns early, so the completion message is not logged.
            if (list == null || list.Count == 0)
                return list;
            m_log.DebugFormat("Query items of {0} is done!", m_itemType);
            return list;
        }
        private readonly ILog m_log;
    }
}

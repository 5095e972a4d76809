/*
 * Loads every item of type T for the logged-in user, using the minimum SQL timestamp, and fills
 * the tree list with the result. The completion handler clears the list, adds the results while
 * IfLoading is set, and moves focus to the top. If adding fails, it logs the error, shows a
 * message box and leaves focus where it was.
 */
using System.Collections.Generic; using PELDEBEX.Library.BaseTreeList; using PELDEBEX.Library.FormLibrary; using System.Windows.Forms; using log4net; using PELDEBEX.Client.Framework.Generic; using PELDEBEX.Client.Access.Proxy; using PELDEBEX.ServerCluster.Common;

namespace Library.BasePanels.Components
{
    public class QueryWorker<T> : LoadWorker<T> where T : IGenericItem
    {
        public QueryWorker(ITreeListHost<NewEventArgs<T>> host, IBaseDB<T> itemDB, ItemType itemType)
            : base(host, itemDB, itemType)
        {
        }

        private readonly ILog m_logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        void QueryWorker_WorkerCompleted(object sender, bool ifSuccessful, IList<NewEventArgs<T>> ret)
        {
            // A failed run leaves the list untouched.
            if (!ifSuccessful)
                return;

            TreeList.ResetAll();
            // IfLoading stays true only while rows are added. The finally block clears it even
            // when the add fails and the handler returns early.
            TreeList.IfLoading = true;
            try
            {
                try
                {
                    TreeList.AddArgsRange(ret);
                }
                catch (System.Exception exp)
                {
                    m_logger.Error("Failed calling m_treeList.AddArgsRange!", exp);
                    PELDEBEXMessageBox.Show("Failed to add items to list!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            finally
            {
                TreeList.IfLoading = false;
            }

            TreeList.MoveFocusToTop();
        }

        protected override IList<NewEventArgs<T>> _Run(bool isInitial)
        {
            m_logger.DebugFormat("Querying {0}...", this.m_itemType);
            // The list is cleared for a repeat query but left as it is on the first one.
            if (!isInitial)
                TreeList.ResetAll();

            // Starting from the minimum SQL date-time asks for all items rather than only those
            // changed since a later time.
            var list = LoadDB(Constants.SqlMinimumDateTime);

            // A null or empty result is returned as it is, without the second debug line.
            if (list == null || list.Count == 0)
                return list;

            m_logger.DebugFormat("Queried {0}.", this.m_itemType);

            return list;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using PELDEBEX.Client.Framework.BaseWorker;

namespace PELDEBEX.Library.BaseTreeList
{
    /// <summary>
    /// a control that shows its items in a ctrlBaseTreeList
    /// </summary>
    public interface ITreeListHost<TArgs> where TArgs : IBaseWorkerArgs
    {
        void InitArgs();
        void AfterInit();
        bool IsArgsVisible(TArgs args);
        bool IsFilteringAllowed();
        bool GetDataRow(TArgs args, DataRow row);
        DataTable GetDataTable();
        void CustomizeColumns();
        ctrlBaseTreeList<TArgs> TreeList { get; }
    }

    /// <summary>
    /// A list of items (one row per item, found by its UID). The columns and the rows come from the host,
    /// the control that the list is in: LoadData(host), or the first item added.
    /// </summary>
    public class ctrlBaseTreeList<TArgs> : TreeList where TArgs : IBaseWorkerArgs
    {
        #region Fields

        private readonly Dictionary<string, TreeListNode> m_nodes = new Dictionary<string, TreeListNode>();
        private ITreeListHost<TArgs> m_host;
        private DataTable m_table;

        #endregion

        #region Delegates and events

        public delegate void SelectionChangedDlg(object sender, EventArgs e);
        public delegate void NodeEventDlg(object sender, IList<TArgs> objects, KeyEventArgs e);

        /// <summary>
        /// raised after the selection changed
        /// </summary>
        public event SelectionChangedDlg AsyncSelectionChanged;

        /// <summary>
        /// raised after the focused row changed
        /// </summary>
        public event FocusedNodeChangedEventHandler AsyncFocusedNodeChanged;

        /// <summary>
        /// Enter on the selected rows (EnableKeyEvents)
        /// </summary>
        public event NodeEventDlg KeyOpen;

        /// <summary>
        /// Delete on the selected rows (EnableKeyEvents)
        /// </summary>
        public event NodeEventDlg KeyDelete;

        /// <summary>
        /// rows were selected (EnableHighlight)
        /// </summary>
        public event NodeEventDlg NodesHighlighted;

        #endregion

        #region Ctor

        public ctrlBaseTreeList()
        {
            FocusedNodeChanged += delegate(object sender, FocusedNodeChangedEventArgs e)
            {
                Later(delegate
                {
                    if (AsyncFocusedNodeChanged != null)
                        AsyncFocusedNodeChanged(this, e);
                });
            };
            SelectionChanged += delegate
            {
                Later(delegate
                {
                    if (AsyncSelectionChanged != null)
                        AsyncSelectionChanged(this, EventArgs.Empty);
                    if (EnableHighlight && !IfLoading && Selection.Count > 0 && NodesHighlighted != null)
                        NodesHighlighted(this, SelectionArgs, null);
                });
            };
        }

        #endregion

        #region Properties

        public bool EnableHighlight { get; set; }

        public bool EnableKeyEvents { get; set; }

        /// <summary>
        /// the list is being filled: no highlight
        /// </summary>
        public bool IfLoading { get; set; }

        public TArgs FocusedArgs
        {
            get { return FocusedNode == null ? default(TArgs) : (TArgs)FocusedNode.Tag; }
        }

        public IList<TArgs> SelectionArgs
        {
            get { return Selection.Select(n => (TArgs)n.Tag).ToList(); }
        }

        internal IEnumerable<TArgs> AllArgs
        {
            get { return Nodes.Select(n => (TArgs)n.Tag).ToList(); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// shows the host's columns and lets the host load its items
        /// </summary>
        public void LoadData(ITreeListHost<TArgs> host)
        {
            m_host = host;
            InitColumns();
            host.InitArgs();
            host.AfterInit();
        }

        public void MoveFocusToTop()
        {
            FocusedNode = Nodes.FirstOrDefault(n => n.Visible);
        }

        /// <summary>
        /// hides the rows the host does not show, when it filters
        /// </summary>
        public void RefreshFilter()
        {
            BeginUpdate();
            try
            {
                foreach (TreeListNode node in Nodes)
                    node.Visible = IsVisible((TArgs)node.Tag);
            }
            finally
            {
                EndUpdate();
            }
        }

        /// <summary>
        /// adds the item's row, or replaces the row of the same UID
        /// </summary>
        public void AddArgs(TArgs args)
        {
            if (m_table == null)
                InitColumns();

            TreeListNode node;
            if (m_nodes.TryGetValue(args.UID, out node))
            {
                UpdateArgs(args, false, true);
                return;
            }

            DataRow row = m_table.NewRow();
            if (!Host.GetDataRow(args, row))
                return;

            node = Nodes.Add(row.ItemArray);
            node.Tag = args;
            node.Visible = IsVisible(args);
            m_nodes[args.UID] = node;
        }

        /// <summary>
        /// adds the items' rows (ifClear: in place of all rows)
        /// </summary>
        public void AddArgsRange(IList<TArgs> list, bool ifClear = false)
        {
            BeginUpdate();
            try
            {
                if (ifClear)
                    ResetAll();
                foreach (TArgs args in list)
                    AddArgs(args);
            }
            finally
            {
                EndUpdate();
            }
        }

        public TArgs FindArgs(string uid)
        {
            TreeListNode node;
            return uid != null && m_nodes.TryGetValue(uid, out node) ? (TArgs)node.Tag : default(TArgs);
        }

        /// <summary>
        /// replaces the row of the item's UID (focus: focus it; refreshFilter: show or hide it as the host filters)
        /// </summary>
        public void UpdateArgs(TArgs args, bool focus, bool refreshFilter)
        {
            TreeListNode node;
            if (!m_nodes.TryGetValue(args.UID, out node))
                return;

            DataRow row = m_table.NewRow();
            Host.GetDataRow(args, row);
            foreach (DataColumn column in m_table.Columns)
                node.SetValue(column.ColumnName, row[column]);
            node.Tag = args;
            if (refreshFilter)
                node.Visible = IsVisible(args);
            RefreshNodes();

            if (focus)
                FocusedNode = node;
        }

        public void RemoveArgs(TArgs args)
        {
            TreeListNode node;
            if (!m_nodes.TryGetValue(args.UID, out node))
                return;

            m_nodes.Remove(args.UID);
            Nodes.Remove(node);
        }

        public void ResetAll()
        {
            m_nodes.Clear();
            FocusedNode = null;
            Nodes.Clear();
        }

        #endregion

        #region Overrides

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (!EnableKeyEvents)
                return;

            if (e.KeyCode == Keys.Enter && KeyOpen != null)
                KeyOpen(this, SelectionArgs, e);
            else if (e.KeyCode == Keys.Delete && KeyDelete != null)
                KeyDelete(this, SelectionArgs, e);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// the host: the one given to LoadData, else the control the list is in
        /// </summary>
        private ITreeListHost<TArgs> Host
        {
            get
            {
                for (Control parent = Parent; m_host == null && parent != null; parent = parent.Parent)
                    m_host = parent as ITreeListHost<TArgs>;
                return m_host;
            }
        }

        private void InitColumns()
        {
            m_table = Host.GetDataTable();
            Columns.Clear();
            foreach (DataColumn column in m_table.Columns)
            {
                TreeListColumn treeListColumn = Columns.Add();
                treeListColumn.FieldName = column.ColumnName;
                treeListColumn.Caption = column.Caption;
            }
            Host.CustomizeColumns();
        }

        private bool IsVisible(TArgs args)
        {
            return !Host.IsFilteringAllowed() || Host.IsArgsVisible(args);
        }

        /// <summary>
        /// runs the action after the current event
        /// </summary>
        private void Later(MethodInvoker action)
        {
            if (IsHandleCreated)
                BeginInvoke(action);
            else
                action();
        }

        #endregion
    }

    /// <summary>
    /// adds or updates rows of a list from any thread
    /// </summary>
    public class TreeListHandler<TArgs> where TArgs : IBaseWorkerArgs
    {
        private readonly ctrlBaseTreeList<TArgs> m_treeList;

        public TreeListHandler(ctrlBaseTreeList<TArgs> treeList)
        {
            m_treeList = treeList;
        }

        public void Update(IList<TArgs> list)
        {
            Update(list, false, true);
        }

        /// <summary>
        /// adds the rows of new items and replaces the others (focus, refreshFilter: as ctrlBaseTreeList.UpdateArgs)
        /// </summary>
        public void Update(IList<TArgs> list, bool focus, bool refreshFilter)
        {
            if (m_treeList.InvokeRequired)
            {
                m_treeList.Invoke((MethodInvoker)delegate { Update(list, focus, refreshFilter); });
                return;
            }

            foreach (TArgs args in list)
            {
                if (m_treeList.FindArgs(args.UID) == null)
                    m_treeList.AddArgs(args);
                else
                    m_treeList.UpdateArgs(args, focus, refreshFilter);
            }
        }
    }
}

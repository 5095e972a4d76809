// Stand-in for the DevExpress WinForms suite (not in this repository): DevExpress.XtraTreeList (a flat tree list shown as a
// DataGridView), .Columns (columns) and .Painter (column header painter), built on System.Windows.Forms.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Painter;
using WinBorderStyle = System.Windows.Forms.BorderStyle;

namespace DevExpress.XtraTreeList
{
    #region Small types
    public enum ShowButtonModeEnum
    {
        Default, ShowForFocusedCell, ShowOnlyInEditor
    }

    public delegate void FocusedNodeChangedEventHandler(object sender, FocusedNodeChangedEventArgs e);

    public delegate void CustomDrawColumnHeaderEventHandler(object sender, CustomDrawColumnHeaderEventArgs e);

    public class FocusedNodeChangedEventArgs : EventArgs
    {
        public FocusedNodeChangedEventArgs(TreeListNode oldNode, TreeListNode node)
        {
            OldNode = oldNode;
            Node = node;
        }

        public TreeListNode OldNode { get; }
        public TreeListNode Node { get; }
    }

    /// <summary>Raised while a column header is painted; Handled skips the default painting.</summary>
    public class CustomDrawColumnHeaderEventArgs : EventArgs
    {
        internal CustomDrawColumnHeaderEventArgs(TreeListColumn column, ObjectPainter painter, ObjectInfoArgs objectArgs, Rectangle captionRect)
        {
            Column = column;
            Painter = painter;
            ObjectArgs = objectArgs;
            CaptionRect = captionRect;
        }

        public TreeListColumn Column { get; }
        public ObjectPainter Painter { get; }
        public ObjectInfoArgs ObjectArgs { get; }
        public Graphics Graphics => ObjectArgs.Graphics;
        public Rectangle CaptionRect { get; }
        public bool Handled { get; set; }
    }

    public class TreeListOptionsBehavior
    {
        public bool DragNodes { get; set; }
        public bool AutoMoveRowFocus { get; set; }
        /// <summary>
        /// Editable is only stored and defaults to false, and the grid always stays read-only,
        /// whereas DevExpress defaults Editable to true and lets the user edit cells.
        /// </summary>
        public bool Editable { get; set; }
        public bool MoveOnEdit { get; set; }
        public bool ResizeNodes { get; set; }
    }

    public class TreeListOptionsMenu
    {
        public bool EnableColumnMenu { get; set; }
        public bool EnableFooterMenu { get; set; }
    }

    /// <summary>MultiSelect is honoured.</summary>
    public class TreeListOptionsSelection
    {
        /// <summary>
        /// EnableAppearanceFocusedCell is only stored and defaults to false here, whereas
        /// DevExpress defaults it to true and highlights the focused cell.
        /// </summary>
        public bool EnableAppearanceFocusedCell { get; set; }
        public bool MultiSelect { get; set; }
    }

    /// <summary>EnableAppearanceEvenRow/OddRow and ShowVertLines are honoured.</summary>
    public class TreeListOptionsView
    {
        public bool AutoCalcPreviewLineCount { get; set; }
        public bool EnableAppearanceEvenRow { get; set; }
        public bool EnableAppearanceOddRow { get; set; }
        /// <summary>
        /// ShowButtons, ShowFocusedFrame, ShowIndicator and ShowRoot default to false here and are
        /// only stored; DevExpress defaults them to true and draws the expand buttons, focus frame,
        /// row indicator and root lines, while this grid never shows row headers or tree lines.
        /// </summary>
        public bool ShowButtons { get; set; }
        public bool ShowFocusedFrame { get; set; }
        public bool ShowIndicator { get; set; }
        public bool ShowPreview { get; set; }
        public bool ShowRoot { get; set; }
        public bool ShowVertLines { get; set; } = true;
    }

    /// <summary>Colours of the list; Row, EvenRow, OddRow, SelectedRow, FocusedRow and Empty are applied.</summary>
    public class TreeListAppearanceCollection
    {
        public AppearanceObject Empty { get; } = new AppearanceObject();
        public AppearanceObject EvenRow { get; } = new AppearanceObject();
        public AppearanceObject FocusedCell { get; } = new AppearanceObject();
        public AppearanceObject FocusedRow { get; } = new AppearanceObject();
        public AppearanceObject FooterPanel { get; } = new AppearanceObject();
        public AppearanceObject GroupButton { get; } = new AppearanceObject();
        public AppearanceObject GroupFooter { get; } = new AppearanceObject();
        public AppearanceObject HideSelectionRow { get; } = new AppearanceObject();
        public AppearanceObject HorzLine { get; } = new AppearanceObject();
        public AppearanceObject OddRow { get; } = new AppearanceObject();
        public AppearanceObject Preview { get; } = new AppearanceObject();
        public AppearanceObject Row { get; } = new AppearanceObject();
        public AppearanceObject SelectedRow { get; } = new AppearanceObject();
        public AppearanceObject TreeLine { get; } = new AppearanceObject();
        public AppearanceObject VertLine { get; } = new AppearanceObject();
    }
    #endregion

    #region Nodes
    /// <summary>A row: one value per column.</summary>
    public class TreeListNode
    {
        private readonly Dictionary<TreeListColumn, object> m_values = new Dictionary<TreeListColumn, object>();
        private bool m_visible = true;

        internal TreeListNode(TreeList owner) => Owner = owner;

        public object Tag { get; set; }

        /// <summary>Hidden nodes are not shown and leave the selection.</summary>
        public bool Visible
        {
            get { return m_visible; }
            set
            {
                if (m_visible != value)
                {
                    m_visible = value;
                    Owner?.RefreshNodes();
                }
            }
        }

        internal TreeList Owner { get; set; }
        internal DataGridViewRow Row { get; set; }

        public object GetValue(TreeListColumn column)
        {
            object value;
            return column != null && m_values.TryGetValue(column, out value) ? value : null;
        }

        public object GetValue(string fieldName) => GetValue(Owner?.Columns[fieldName]);

        /// <summary>Stores a value; RefreshNodes shows it.</summary>
        public void SetValue(string fieldName, object value) => Store(Owner?.Columns[fieldName], value);

        /// <summary>
        /// Only records the value, for SetValue too; unlike DevExpress, where SetValue updates the
        /// shown cell at once, the grid shows the new value only after the next RefreshNodes, for
        /// example through EndUpdate or a column change.
        /// </summary>
        internal void Store(TreeListColumn column, object value)
        {
            if (column != null)
            {
                m_values[column] = value;
            }
        }
    }

    public class TreeListNodes : ReadOnlyCollection<TreeListNode>
    {
        private readonly TreeList m_owner;

        internal TreeListNodes(TreeList owner) : base(new List<TreeListNode>()) => m_owner = owner;

        /// <summary>Appends a node with the values in Columns order.</summary>
        public TreeListNode Add(object[] values)
        {
            var node = new TreeListNode(m_owner);
            for (int i = 0; values != null && i < values.Length && i < m_owner.Columns.Count; i++)
            {
                node.Store(m_owner.Columns[i], values[i]);
            }
            Items.Add(node);
            m_owner.RefreshNodes();
            return node;
        }

        public void Remove(TreeListNode node)
        {
            if (Items.Remove(node))
            {
                node.Owner = null;
                m_owner.RefreshNodes();
            }
        }

        public void Clear()
        {
            Items.ToList().ForEach(n => n.Owner = null);
            Items.Clear();
            m_owner.RefreshNodes();
        }
    }

    public class TreeListMultiSelection : ReadOnlyCollection<TreeListNode>
    {
        private readonly TreeList m_owner;

        internal TreeListMultiSelection(TreeList owner) : base(new List<TreeListNode>()) => m_owner = owner;

        /// <summary>Replaces the selection and focuses the first shown of the nodes (none: the focus stays).</summary>
        public void Set(IEnumerable<TreeListNode> nodes)
        {
            List<TreeListNode> list = nodes.ToList();
            m_owner.SetState(list, list.FirstOrDefault(m_owner.IsShown) ?? m_owner.FocusedNode, true);
        }

        /// <summary>Unselects all nodes; the focus stays.</summary>
        public void Clear() => m_owner.SetState(new TreeListNode[0], m_owner.FocusedNode, true);

        internal void Replace(List<TreeListNode> nodes)
        {
            Items.Clear();
            nodes.ForEach(Items.Add);
        }
    }
    #endregion

    /// <summary>A flat list of nodes shown in a read-only, full-row-select grid with one grid column per visible column.</summary>
    public class TreeList : Control, ISupportInitialize
    {
        #region Fields
        private readonly Grid m_grid;
        private readonly HeaderObjectPainter m_headerPainter = new HeaderObjectPainter();
        private TreeListNode m_focused;
        private BorderStyles m_borderStyle;
        private int m_updateCount;
        private bool m_syncing;
        #endregion

        public TreeList()
        {
            Columns = new TreeListColumnCollection(this);
            Nodes = new TreeListNodes(this);
            Selection = new TreeListMultiSelection(this);
            m_grid = new Grid(this) { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false };
            m_grid.AllowUserToResizeRows = m_grid.RowHeadersVisible = m_grid.MultiSelect = false;
            m_grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            m_grid.SelectionChanged += (s, e) => ReadGrid();
            m_grid.CurrentCellChanged += (s, e) => ReadGrid();
            m_grid.CellFormatting += OnCellFormatting;
            m_grid.CellPainting += OnCellPainting;
            m_grid.ColumnHeaderMouseClick += OnHeaderClick;
            m_grid.DragEnter += (s, e) => OnDragEnter(e);
            m_grid.DragOver += (s, e) => OnDragOver(e);
            m_grid.DragDrop += (s, e) => OnDragDrop(e);
            m_grid.DragLeave += (s, e) => OnDragLeave(e);
            m_grid.MouseDown += (s, e) => OnMouseDown(e);
            m_grid.MouseMove += (s, e) => OnMouseMove(e);
            m_grid.MouseUp += (s, e) => OnMouseUp(e);
            m_grid.DoubleClick += (s, e) => OnDoubleClick(e);
            Controls.Add(m_grid);
            AllowDrop = true;
        }

        #region Properties
        public TreeListColumnCollection Columns { get; }
        public TreeListNodes Nodes { get; }
        public TreeListMultiSelection Selection { get; }
        public TreeListOptionsBehavior OptionsBehavior { get; } = new TreeListOptionsBehavior();
        public TreeListOptionsMenu OptionsMenu { get; } = new TreeListOptionsMenu();
        public TreeListOptionsSelection OptionsSelection { get; } = new TreeListOptionsSelection();
        public TreeListOptionsView OptionsView { get; } = new TreeListOptionsView();
        public TreeListAppearanceCollection Appearance { get; } = new TreeListAppearanceCollection();
        public ShowButtonModeEnum ShowButtonMode { get; set; }

        public BorderStyles BorderStyle
        {
            get { return m_borderStyle; }
            set
            {
                m_borderStyle = value;
                m_grid.BorderStyle = value == BorderStyles.NoBorder ? WinBorderStyle.None : WinBorderStyle.FixedSingle;
            }
        }

        /// <summary>Setting focuses and selects only that node (null clears focus and selection).</summary>
        public TreeListNode FocusedNode
        {
            get { return m_focused; }
            set { SetState(new[] { value }, value, true); }
        }

        public override bool AllowDrop
        {
            get { return base.AllowDrop; }
            set
            {
                base.AllowDrop = value;
                if (m_grid != null)
                {
                    m_grid.AllowDrop = value;
                }
            }
        }
        #endregion

        #region Events
        public event FocusedNodeChangedEventHandler FocusedNodeChanged;
        public event EventHandler SelectionChanged;
        public event CustomDrawColumnHeaderEventHandler CustomDrawColumnHeader;
        #endregion

        #region Methods
        public void BeginUpdate() => m_updateCount++;

        public void EndUpdate()
        {
            if (m_updateCount > 0 && --m_updateCount == 0)
            {
                RefreshNodes();
            }
        }

        void ISupportInitialize.BeginInit() => BeginUpdate();
        void ISupportInitialize.EndInit() => EndUpdate();

        /// <summary>Re-renders the grid from the columns and the visible nodes (deferred while updating).</summary>
        public void RefreshNodes()
        {
            SetState(Selection, m_focused, false);
            if (m_updateCount > 0)
            {
                return;
            }
            m_syncing = true;
            try
            {
                Render();
            }
            finally
            {
                m_syncing = false;
            }
            PushState();
        }

        private void Render()
        {
            m_grid.Rows.Clear();
            m_grid.Columns.Clear();
            m_grid.CellBorderStyle = OptionsView.ShowVertLines ? DataGridViewCellBorderStyle.Single : DataGridViewCellBorderStyle.SingleHorizontal;
            m_grid.BackgroundColor = Appearance.Empty.Options.UseBackColor ? Appearance.Empty.BackColor : SystemColors.Window;
            List<TreeListColumn> columns = Columns.Where(c => c.Visible).ToList();
            foreach (TreeListColumn column in columns)
            {
                bool sort = column.OptionsColumn.AllowSort;
                var gridColumn = new DataGridViewTextBoxColumn { HeaderText = column.HeaderText, Tag = column };
                gridColumn.Resizable = column.OptionsColumn.AllowSize ? DataGridViewTriState.True : DataGridViewTriState.False;
                gridColumn.SortMode = sort ? DataGridViewColumnSortMode.Programmatic : DataGridViewColumnSortMode.NotSortable;
                gridColumn.AutoSizeMode = column.Width > 0 ? DataGridViewAutoSizeColumnMode.None : DataGridViewAutoSizeColumnMode.Fill;
                gridColumn.Width = column.Width > 0 ? column.Width : gridColumn.Width;
                m_grid.Columns.Add(gridColumn);
                gridColumn.HeaderCell.SortGlyphDirection = sort ? column.SortOrder : SortOrder.None;
            }
            IEnumerable<TreeListNode> nodes = Nodes.Where(n => n.Visible && columns.Count > 0);
            TreeListColumn sorted = columns.FirstOrDefault(c => c.SortOrder != SortOrder.None);
            if (sorted != null)
            {
                Comparer<object> comparer = Comparer<object>.Create(CompareValues);
                nodes = sorted.SortOrder == SortOrder.Ascending ? nodes.OrderBy(n => n.GetValue(sorted), comparer)
                    : nodes.OrderByDescending(n => n.GetValue(sorted), comparer);
            }
            Nodes.ToList().ForEach(n => n.Row = null);
            foreach (TreeListNode node in nodes)
            {
                node.Row = m_grid.Rows[m_grid.Rows.Add(columns.Select(c => Display(c, node.GetValue(c))).ToArray())];
                node.Row.Tag = node;
            }
        }

        internal bool IsShown(TreeListNode node) => node != null && node.Owner == this && node.Visible;

        /// <summary>Sets selection and focus (dropping hidden and foreign nodes), shows them if asked, raises the events.</summary>
        internal void SetState(IEnumerable<TreeListNode> nodes, TreeListNode focus, bool show)
        {
            List<TreeListNode> selection = nodes.Where(IsShown).Distinct().Take(OptionsSelection.MultiSelect ? int.MaxValue : 1).ToList();
            TreeListNode old = m_focused;
            bool changed = selection.Count != Selection.Count || selection.Except(Selection).Any();
            Selection.Replace(selection);
            m_focused = IsShown(focus) ? focus : null;
            if (show)
            {
                PushState();
            }
            m_grid.Invalidate();
            if (old != m_focused)
            {
                FocusedNodeChanged?.Invoke(this, new FocusedNodeChangedEventArgs(old, m_focused));
            }
            if (changed)
            {
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Shows selection and focus in the grid.</summary>
        private void PushState()
        {
            if (m_updateCount > 0)
            {
                return;
            }
            m_syncing = true;
            if (m_grid.MultiSelect != OptionsSelection.MultiSelect)
            {
                m_grid.MultiSelect = OptionsSelection.MultiSelect;
            }
            m_grid.CurrentCell = m_focused?.Row?.Cells[0];
            var selected = new HashSet<TreeListNode>(Selection);
            m_grid.Rows.Cast<DataGridViewRow>().ToList().ForEach(r => r.Selected = selected.Contains(r.Tag as TreeListNode));
            m_syncing = false;
        }

        /// <summary>Takes over selection and focus the user changed in the grid.</summary>
        private void ReadGrid()
        {
            if (!m_syncing)
            {
                IEnumerable<DataGridViewRow> rows = m_grid.SelectedRows.Cast<DataGridViewRow>().OrderBy(r => r.Index);
                SetState(rows.Select(r => r.Tag as TreeListNode), m_grid.CurrentRow?.Tag as TreeListNode, false);
            }
        }

        private static string Display(TreeListColumn column, object value)
        {
            RepositoryItem edit = column.ColumnEdit;
            return edit != null && edit.Paints ? null : column.Format.Format(edit != null ? edit.DisplayValue(value) : value);
        }

        private static int CompareValues(object a, object b)
        {
            if (a == null || b == null)
            {
                return a == null ? (b == null ? 0 : -1) : 1;
            }
            return a.GetType() == b.GetType() && a is IComparable c ? c.CompareTo(b) : string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture);
        }
        #endregion

        #region Grid handlers
        private void OnCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0)
            {
                return;
            }
            bool even = e.RowIndex % 2 == 0, alternate = even ? OptionsView.EnableAppearanceEvenRow : OptionsView.EnableAppearanceOddRow;
            AppearanceObject[] rows = { Appearance.Row, even ? Appearance.EvenRow : Appearance.OddRow };
            foreach (AppearanceObject a in rows.Take(alternate ? 2 : 1))
            {
                e.CellStyle.BackColor = a.Options.UseBackColor ? a.BackColor : e.CellStyle.BackColor;
                e.CellStyle.ForeColor = a.Options.UseForeColor ? a.ForeColor : e.CellStyle.ForeColor;
            }
            AppearanceObject selected = m_grid.Rows[e.RowIndex].Tag == m_focused ? Appearance.FocusedRow : Appearance.SelectedRow;
            e.CellStyle.SelectionBackColor = selected.Options.UseBackColor ? selected.BackColor : e.CellStyle.SelectionBackColor;
            e.CellStyle.SelectionForeColor = selected.Options.UseForeColor ? selected.ForeColor : e.CellStyle.SelectionForeColor;
        }

        /// <summary>Raises CustomDrawColumnHeader for headers; paints the cells of painting editors.</summary>
        private void OnCellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            TreeListColumn column = e.ColumnIndex < 0 ? null : (TreeListColumn)m_grid.Columns[e.ColumnIndex].Tag;
            if (column != null && e.RowIndex < 0)
            {
                var info = new HeaderObjectInfoArgs { Graphics = e.Graphics, Bounds = e.CellBounds, Caption = column.HeaderText, Font = e.CellStyle.Font };
                var args = new CustomDrawColumnHeaderEventArgs(column, m_headerPainter, info, Rectangle.Inflate(e.CellBounds, -4, -2));
                CustomDrawColumnHeader?.Invoke(this, args);
                e.Handled = args.Handled;
            }
            else if (column?.ColumnEdit != null && column.ColumnEdit.Paints)
            {
                e.PaintBackground(e.CellBounds, true);
                column.ColumnEdit.Paint(e.Graphics, e.CellBounds, ((TreeListNode)m_grid.Rows[e.RowIndex].Tag).GetValue(column), e.CellStyle.Font);
                e.Handled = true;
            }
        }

        /// <summary>A left click on a sortable header sorts by that column (ascending, then toggling).</summary>
        private void OnHeaderClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            var column = (TreeListColumn)m_grid.Columns[e.ColumnIndex].Tag;
            if (e.Button == MouseButtons.Left && column.OptionsColumn.AllowSort)
            {
                SortOrder order = column.SortOrder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
                Columns.ToList().ForEach(c => c.SortOrder = SortOrder.None);
                column.SortOrder = order;
                BeginInvoke((Action)RefreshNodes);
            }
        }

        protected override void OnContextMenuStripChanged(EventArgs e)
        {
            base.OnContextMenuStripChanged(e);
            m_grid.ContextMenuStrip = ContextMenuStrip;
        }

        /// <summary>The inner grid: passes its key presses (Enter too) to the list's KeyDown.</summary>
        private sealed class Grid : DataGridView
        {
            private readonly TreeList m_owner;

            public Grid(TreeList owner) => m_owner = owner;

            protected override void OnKeyDown(KeyEventArgs e)
            {
                m_owner.OnKeyDown(e);
                if (!e.Handled)
                {
                    base.OnKeyDown(e);
                }
            }

            protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
            {
                if (keyData != Keys.Enter)
                {
                    return base.ProcessCmdKey(ref msg, keyData);
                }
                m_owner.OnKeyDown(new KeyEventArgs(keyData));
                return true;
            }

            protected override void OnHandleCreated(EventArgs e) => Quiet(() => base.OnHandleCreated(e));
            protected override void OnBindingContextChanged(EventArgs e) => Quiet(() => base.OnBindingContextChanged(e));

            /// <summary>Ignores the grid's own current cell moves, then shows the list's state again.</summary>
            private void Quiet(Action action)
            {
                bool syncing = m_owner.m_syncing;
                m_owner.m_syncing = true;
                action();
                m_owner.m_syncing = syncing;
                if (!syncing)
                {
                    m_owner.PushState();
                }
            }
        }
        #endregion
    }
}

namespace DevExpress.XtraTreeList.Columns
{
    /// <summary>AllowSort and AllowSize are honoured; the rest is stored.</summary>
    public class TreeListOptionsColumn
    {
        /// <summary>
        /// Only AllowSize and AllowSort default to true in this stub; AllowEdit, AllowFocus,
        /// AllowMove, AllowMoveToCustomizationForm and ShowInCustomizationForm default to false and
        /// are only stored, whereas DevExpress defaults these to true.
        /// </summary>
        public bool AllowEdit { get; set; }
        public bool AllowFocus { get; set; }
        public bool AllowMove { get; set; }
        public bool AllowMoveToCustomizationForm { get; set; }
        public bool AllowSize { get; set; } = true;
        public bool AllowSort { get; set; } = true;
        public bool FixedWidth { get; set; }
        public bool ReadOnly { get; set; }
        public bool ShowInCustomizationForm { get; set; }
    }

    /// <summary>A column; changing how it shows re-renders the list.</summary>
    public class TreeListColumn
    {
        #region Fields
        private string m_fieldName = "";
        private string m_caption = "";
        private int m_width;
        private bool m_visible = true;
        private RepositoryItem m_columnEdit;
        #endregion

        internal TreeListColumn(TreeList owner)
        {
            Owner = owner;
            Format = new FormatInfo { Changed = Changed };
        }

        #region Properties
        public string FieldName
        {
            get { return m_fieldName; }
            set { m_fieldName = value; Changed(); }
        }

        /// <summary>Header text (the field name when empty).</summary>
        public string Caption
        {
            get { return m_caption; }
            set { m_caption = value; Changed(); }
        }

        /// <summary>Width in pixels; 0: the column fills the free space.</summary>
        public int Width
        {
            get { return m_width; }
            set { m_width = value; Changed(); }
        }

        public bool Visible
        {
            get { return m_visible; }
            set { m_visible = value; Changed(); }
        }

        /// <summary>Shows the cells: combo item text, progress bar, picture, image combo image.</summary>
        public RepositoryItem ColumnEdit
        {
            get { return m_columnEdit; }
            set
            {
                m_columnEdit = value;
                if (value != null)
                {
                    value.Changed += OnEditChanged;
                }
                Changed();
            }
        }

        public TreeListOptionsColumn OptionsColumn { get; } = new TreeListOptionsColumn();
        public FormatInfo Format { get; }

        /// <summary>None unless the user sorted by clicking the header.</summary>
        public SortOrder SortOrder { get; internal set; }

        internal TreeList Owner { get; set; }
        internal string HeaderText => string.IsNullOrEmpty(m_caption) ? m_fieldName : m_caption;
        #endregion

        private void Changed() => Owner?.RefreshNodes();
        private void OnEditChanged(object sender, EventArgs e) => (sender == m_columnEdit ? Owner : null)?.RefreshNodes();
    }

    public class TreeListColumnCollection : ReadOnlyCollection<TreeListColumn>
    {
        private readonly TreeList m_owner;

        internal TreeListColumnCollection(TreeList owner) : base(new List<TreeListColumn>()) => m_owner = owner;

        /// <summary>The column with that field name, or null.</summary>
        public TreeListColumn this[string fieldName] => Items.FirstOrDefault(c => c.FieldName == fieldName);

        /// <summary>Appends a new visible column.</summary>
        public TreeListColumn Add()
        {
            var column = new TreeListColumn(m_owner);
            Items.Add(column);
            m_owner.RefreshNodes();
            return column;
        }

        public void Clear()
        {
            Items.ToList().ForEach(c => c.Owner = null);
            Items.Clear();
            m_owner.RefreshNodes();
        }
    }
}

namespace DevExpress.XtraTreeList.Painter
{
    /// <summary>What a column header shows.</summary>
    public class HeaderObjectInfoArgs : ObjectInfoArgs
    {
        public string Caption { get; set; }
        public Font Font { get; set; }
    }

    /// <summary>Paints a default column header: background, border lines and caption.</summary>
    public class HeaderObjectPainter : ObjectPainter
    {
        public override void DrawObject(ObjectInfoArgs e)
        {
            Rectangle r = e.Bounds;
            e.Graphics.FillRectangle(SystemBrushes.Control, r);
            e.Graphics.DrawLines(SystemPens.ControlDark, new[] { new Point(r.Left, r.Bottom - 1), new Point(r.Right - 1, r.Bottom - 1), new Point(r.Right - 1, r.Top) });
            var header = e as HeaderObjectInfoArgs;
            TextRenderer.DrawText(e.Graphics, header?.Caption, header?.Font ?? Control.DefaultFont, Rectangle.Inflate(r, -4, 0), SystemColors.ControlText,
                                  TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }
    }
}

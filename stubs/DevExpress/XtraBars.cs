// Stand-in for the DevExpress WinForms suite (not in this repository): DevExpress.XtraBars (bar manager, bars shown as tool
// strips, popup menus shown as context menus, bar items), built on System.Windows.Forms.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
    #region Small types
    [Flags]
    public enum BarLinkUserDefines
    {
        None = 0, PaintStyle = 1
    }

    /// <summary>Standard = image only (caption if no image), Caption = text, CaptionGlyph = image and text.</summary>
    public enum BarItemPaintStyle
    {
        Standard, Caption, CaptionGlyph
    }

    public enum BarButtonStyle
    {
        Default, Check
    }

    public enum BarDockStyle
    {
        None, Top
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item) => Item = item;
        public BarItem Item { get; }
    }

    /// <summary>Options of a bar (stored only).</summary>
    public class BarOptions
    {
        public bool DisableClose { get; set; }
        public bool DisableCustomization { get; set; }
        public bool RotateWhenVertical { get; set; }
        public bool UseWholeRow { get; set; }
    }

    /// <summary>Link of a bar, popup menu or sub item to an item; BeginGroup puts a separator before it.</summary>
    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarLinkUserDefines userDefines, BarItem item, BarItemPaintStyle paintStyle)
        {
            UserDefines = userDefines;
            Item = item;
            PaintStyle = paintStyle;
        }

        public BarLinkUserDefines UserDefines { get; }
        public BarItem Item { get; }
        public BarItemPaintStyle PaintStyle { get; }
        public bool BeginGroup { get; set; }
    }

    /// <summary>Links of a popup menu.</summary>
    public class BarItemLinks : ItemCollection<LinkPersistInfo>
    {
        internal BarItemLinks(Action changed) : base(changed)
        {
        }

        /// <summary>
        /// Returns the new LinkPersistInfo, whereas DevExpress's BarItemLinks.Add returns a
        /// BarItemLink; because UserDefines is None, the link always follows the item's own
        /// PaintStyle.
        /// </summary>
        public LinkPersistInfo Add(BarItem item)
        {
            var link = new LinkPersistInfo(BarLinkUserDefines.None, item, item.PaintStyle);
            Add(link);
            return link;
        }
    }
    #endregion

    /// <summary>Owns the bars, items and images of a form; shows each bar's tool strip in the first dock control.</summary>
    public class BarManager : Component, ISupportInitialize
    {
        private Control m_form;
        private object m_images;

        public BarManager(IContainer container)
        {
            container?.Add(this);
            Items = new ItemCollection<BarItem>(() => Items.Where(i => i.Manager != this).ToList().ForEach(i => i.Manager = this));
            Bars = new ItemCollection<Bar>(Attach);
            DockControls = new ItemCollection<BarDockControl>(Attach);
            RepositoryItems = new ItemCollection<RepositoryItem>(null);
        }

        #region Properties
        public ItemCollection<BarItem> Items { get; }
        public ItemCollection<Bar> Bars { get; }
        public ItemCollection<BarDockControl> DockControls { get; }
        public ItemCollection<RepositoryItem> RepositoryItems { get; }
        public int MaxItemId { get; set; }
        /// <summary>
        /// ToolTipController is only stored: hints appear as the tool strip's own ToolTipText,
        /// whereas DevExpress shows them through the tool tip controller.
        /// </summary>
        public ToolTipController ToolTipController { get; set; }

        public Control Form
        {
            get { return m_form; }
            set { m_form = value; Attach(); }
        }

        /// <summary>An ImageList; BarItem.ImageIndex points into it.</summary>
        public object Images
        {
            get { return m_images; }
            set { m_images = value; Items.ToList().ForEach(i => i.Refresh()); }
        }
        #endregion

        #region Methods
        public void SetPopupContextMenu(Control control, PopupMenu menu) => control.ContextMenuStrip = menu?.Menu;
        public void BeginUpdate() => Bars.ToList().ForEach(b => b.Strip.SuspendLayout());
        public void EndUpdate() => Bars.ToList().ForEach(b => b.Strip.ResumeLayout(true));

        /// <summary>
        /// Empty in this stub, as is EndInit, so each property set during designer initialization
        /// takes effect at once; DevExpress uses this pair to defer loading until EndInit.
        /// </summary>
        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }

        private void Attach()
        {
            if (m_form != null && DockControls.Count > 0)
            {
                BarDockControl host = DockControls[0];
                host.Dock = DockStyle.Top;
                Bars.Where(b => b.Strip.Parent != host).ToList().ForEach(b => host.Controls.Add(b.Strip));
            }
        }
        #endregion
    }

    /// <summary>Area of the form hosting tool strips; as high as they are.</summary>
    public class BarDockControl : Panel
    {
        protected override Size DefaultSize => Size.Empty;

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            e.Control.SizeChanged += (s, a) => Fit();
            Fit();
        }

        private void Fit() => Height = Controls.Cast<Control>().Sum(c => c.Height);
    }

    /// <summary>A tool bar: shows its links as a tool strip.</summary>
    public class Bar
    {
        public Bar()
        {
            Strip = new ToolStrip { Dock = System.Windows.Forms.DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
            LinksPersistInfo = new ItemCollection<LinkPersistInfo>(() => BarItem.Fill(Strip.Items, LinksPersistInfo, false));
        }

        public string BarName { get; set; }
        /// <summary>
        /// DockCol, DockRow and DockStyle are only stored: every bar goes into the first dock
        /// control in the order of Bars, whereas DevExpress places bars by dock side, row and
        /// column.
        /// </summary>
        public int DockCol { get; set; }
        public int DockRow { get; set; }
        public BarDockStyle DockStyle { get; set; }
        public string Text { get; set; }
        public BarOptions OptionsBar { get; } = new BarOptions();
        public ItemCollection<LinkPersistInfo> LinksPersistInfo { get; }
        internal ToolStrip Strip { get; }
    }

    /// <summary>A context menu showing its item links.</summary>
    public class PopupMenu : Component, ISupportInitialize
    {
        public PopupMenu(IContainer container)
        {
            container?.Add(this);
            ItemLinks = new BarItemLinks(() => BarItem.Fill(Menu.Items, ItemLinks, true));
        }

        public BarItemLinks ItemLinks { get; }
        public BarManager Manager { get; set; }
        public string Name { get; set; }
        internal ContextMenuStrip Menu { get; } = new ContextMenuStrip();

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Menu.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>A command shown by tool strip and menu entries (ToolStripItem.Tag = the item) that follow its state.</summary>
    public class BarItem : Component
    {
        #region Fields
        /// <summary>The entries showing this item, with their link's paint style (null: the item's own).</summary>
        private readonly Dictionary<ToolStripItem, BarItemPaintStyle?> m_entries = new Dictionary<ToolStripItem, BarItemPaintStyle?>();
        private BarManager m_manager;
        private string m_caption = "";
        private string m_hint = "";
        private int m_imageIndex = -1;
        private bool m_enabled = true;
        private BarItemPaintStyle m_paintStyle;
        #endregion

        #region Properties
        public string Caption
        {
            get { return m_caption; }
            set { m_caption = value; Refresh(); }
        }

        public string Hint
        {
            get { return m_hint; }
            set { m_hint = value; Refresh(); }
        }

        public int ImageIndex
        {
            get { return m_imageIndex; }
            set { m_imageIndex = value; Refresh(); }
        }

        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; Refresh(); }
        }

        public BarItemPaintStyle PaintStyle
        {
            get { return m_paintStyle; }
            set { m_paintStyle = value; Refresh(); }
        }

        public object Tag { get; set; }

        internal BarManager Manager
        {
            get { return m_manager; }
            set { m_manager = value; Refresh(); }
        }

        internal virtual bool IsChecked => false;
        internal List<ToolStripItem> Entries => m_entries.Keys.ToList();
        #endregion

        public event ItemClickEventHandler ItemClick;

        #region Methods
        /// <summary>Raises ItemClick as a click on an (enabled) entry does.</summary>
        public void PerformClick()
        {
            if (m_enabled)
            {
                OnPress();
                ItemClick?.Invoke((object)m_manager ?? this, new ItemClickEventArgs(this));
            }
        }

        internal virtual void OnPress()
        {
        }

        /// <summary>Replaces the entries of a tool strip or menu by those of the links.</summary>
        internal static void Fill(ToolStripItemCollection target, IEnumerable<LinkPersistInfo> links, bool menu)
        {
            Clear(target);
            foreach (LinkPersistInfo link in links.Where(l => l.Item != null))
            {
                if (link.BeginGroup && target.Count > 0)
                {
                    target.Add(new ToolStripSeparator());
                }
                BarItem item = link.Item;
                foreach (ToolStripItem entry in item.CreateEntries(menu))
                {
                    item.m_entries[entry] = (link.UserDefines & BarLinkUserDefines.PaintStyle) != 0 ? link.PaintStyle : (BarItemPaintStyle?)null;
                    entry.Tag = item;
                    entry.Disposed += (s, e) => item.m_entries.Remove(entry);
                    target.Add(entry);
                }
                item.Refresh();
            }
        }

        internal static void Clear(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items.Cast<ToolStripItem>().ToList())
            {
                items.Remove(item);
                if (item is ToolStripDropDownItem drop)
                {
                    Clear(drop.DropDownItems);
                }
                item.Dispose();
            }
        }

        /// <summary>The entries showing one link: a button, or a menu item in a menu.</summary>
        internal virtual IEnumerable<ToolStripItem> CreateEntries(bool menu)
        {
            ToolStripItem entry = menu ? new ToolStripMenuItem() : (ToolStripItem)new ToolStripButton();
            entry.Click += (s, e) => PerformClick();
            return new[] { entry };
        }

        internal void Refresh() => m_entries.ToList().ForEach(e => UpdateEntry(e.Key, e.Value ?? m_paintStyle));

        internal virtual void UpdateEntry(ToolStripItem entry, BarItemPaintStyle style)
        {
            var images = m_manager?.Images as ImageList;
            Image image = images != null && m_imageIndex >= 0 && m_imageIndex < images.Images.Count ? images.Images[m_imageIndex] : null;
            bool menu = entry.Owner is ToolStripDropDown;
            entry.Text = m_caption;
            entry.Image = image;
            entry.ToolTipText = m_hint;
            entry.Enabled = m_enabled;
            entry.DisplayStyle = image == null || style == BarItemPaintStyle.Caption && !menu ? ToolStripItemDisplayStyle.Text
                : style == BarItemPaintStyle.Standard && !menu ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.ImageAndText;
            if (entry is ToolStripButton button)
            {
                button.Checked = IsChecked;
            }
            else if (entry is ToolStripMenuItem menuItem)
            {
                menuItem.Checked = IsChecked;
            }
        }
        #endregion
    }

    /// <summary>A button; with ButtonStyle Check a click toggles Down.</summary>
    public class BarBaseButtonItem : BarItem
    {
        private bool m_down;
        public BarButtonStyle ButtonStyle { get; set; }

        public bool Down
        {
            get { return m_down; }
            set { m_down = value; Refresh(); }
        }

        internal override bool IsChecked => ButtonStyle == BarButtonStyle.Check && m_down;

        internal override void OnPress()
        {
            if (ButtonStyle == BarButtonStyle.Check)
            {
                Down = !Down;
            }
        }
    }

    public class BarButtonItem : BarBaseButtonItem
    {
    }

    /// <summary>An entry with a check mark; a click toggles it before ItemClick is raised.</summary>
    public class BarCheckItem : BarBaseButtonItem
    {
        public bool Checked
        {
            get { return Down; }
            set { Down = value; }
        }

        internal override bool IsChecked => Down;

        internal override void OnPress()
        {
            Down = !Down;
        }
    }

    /// <summary>An entry whose drop-down shows its own links.</summary>
    public class BarSubItem : BarItem
    {
        public BarSubItem() => LinksPersistInfo = new ItemCollection<LinkPersistInfo>(() =>
            Entries.OfType<ToolStripDropDownItem>().ToList().ForEach(d => Fill(d.DropDownItems, LinksPersistInfo, true)));

        public ItemCollection<LinkPersistInfo> LinksPersistInfo { get; }

        internal override IEnumerable<ToolStripItem> CreateEntries(bool menu)
        {
            ToolStripDropDownItem entry = menu ? new ToolStripMenuItem() : (ToolStripDropDownItem)new ToolStripDropDownButton();
            entry.Click += (s, e) => PerformClick();
            Fill(entry.DropDownItems, LinksPersistInfo, true);
            return new[] { entry };
        }
    }

    /// <summary>A caption followed by its editor: a combo box, or a drop-down of check entries (value "A, B").</summary>
    public class BarEditItem : BarItem
    {
        #region Fields
        private RepositoryItem m_edit;
        private object m_editValue;
        private int m_width = 100;
        private bool m_syncing;
        #endregion

        #region Properties
        public RepositoryItem Edit
        {
            get { return m_edit; }
            set
            {
                m_edit = value;
                if (value != null)
                {
                    value.Changed += OnEditChanged;
                }
            }
        }

        public object EditValue
        {
            get { return m_editValue; }
            set
            {
                if (!Equals(m_editValue, value))
                {
                    m_editValue = value;
                    Refresh();
                    EditValueChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public int Width
        {
            get { return m_width; }
            set { m_width = value; Refresh(); }
        }
        #endregion

        public event EventHandler EditValueChanged;

        #region Methods
        internal override IEnumerable<ToolStripItem> CreateEntries(bool menu)
        {
            var label = new ToolStripLabel();
            label.Click += (s, e) => PerformClick();
            ToolStripItem editor = null;
            if (m_edit is RepositoryItemComboBox)
            {
                var combo = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                combo.SelectedIndexChanged += (s, e) => SetValue(combo.SelectedItem);
                editor = combo;
            }
            else if (m_edit is RepositoryItemCheckedComboBoxEdit)
            {
                ToolStripDropDownItem drop = menu ? new ToolStripMenuItem() : (ToolStripDropDownItem)new ToolStripDropDownButton();
                drop.DropDown.Closing += (s, e) => e.Cancel = e.CloseReason == ToolStripDropDownCloseReason.ItemClicked;
                editor = drop;
            }
            FillEditor(editor);
            return editor == null ? new ToolStripItem[] { label } : new[] { label, editor };
        }

        internal override void UpdateEntry(ToolStripItem entry, BarItemPaintStyle style)
        {
            if (entry is ToolStripLabel)
            {
                base.UpdateEntry(entry, style);
                return;
            }
            m_syncing = true;
            entry.Enabled = Enabled;
            entry.ToolTipText = Hint;
            entry.AutoSize = false;
            entry.Width = m_width;
            if (entry is ToolStripComboBox combo)
            {
                combo.SelectedIndex = m_editValue == null ? -1 : combo.Items.IndexOf(m_editValue);
            }
            else if (entry is ToolStripDropDownItem drop)
            {
                entry.Text = Convert.ToString(m_editValue);
                string[] parts = entry.Text.Split(',').Select(p => p.Trim()).ToArray();
                Checks(drop).ForEach(m => m.Checked = parts.Contains(m.Text));
            }
            m_syncing = false;
        }

        private static List<ToolStripMenuItem> Checks(ToolStripDropDownItem drop) =>
            drop.DropDownItems.OfType<ToolStripMenuItem>().Where(m => m.Tag is CheckedListBoxItem).ToList();

        /// <summary>Puts the editor's items into an editor entry.</summary>
        private void FillEditor(ToolStripItem editor)
        {
            m_syncing = true;
            if (editor is ToolStripComboBox combo && m_edit is RepositoryItemComboBox items)
            {
                combo.Items.Clear();
                combo.Items.AddRange(items.Items.ToArray());
            }
            else if (editor is ToolStripDropDownItem drop && m_edit is RepositoryItemCheckedComboBoxEdit checks)
            {
                Clear(drop.DropDownItems);
                if (checks.SelectAllItemVisible)
                {
                    drop.DropDownItems.Add("(Select All)", null, (s, e) => SetValue(Checks(drop).All(m => m.Checked) ? "" : Join(Checks(drop))));
                }
                foreach (CheckedListBoxItem item in checks.Items)
                {
                    var check = new ToolStripMenuItem(item.Description) { CheckOnClick = true, Tag = item };
                    check.CheckedChanged += (s, e) => SetValue(Join(Checks(drop).Where(m => m.Checked)));
                    drop.DropDownItems.Add(check);
                }
            }
            m_syncing = false;
        }

        private static string Join(IEnumerable<ToolStripMenuItem> checks) => string.Join(", ", checks.Select(m => m.Text));

        /// <summary>Takes a value the user chose.</summary>
        private void SetValue(object value)
        {
            if (!m_syncing)
            {
                EditValue = value;
            }
        }

        private void OnEditChanged(object sender, EventArgs e)
        {
            if (sender != m_edit)
            {
                return;
            }
            Entries.Where(t => !(t is ToolStripLabel)).ToList().ForEach(FillEditor);
            Refresh();
        }
        #endregion
    }
}

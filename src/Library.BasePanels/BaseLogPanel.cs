/*
 * Base panel for a generic list of logged items of type T, shown in a DevExpress tree list with a
 * toolbar and a matching popup menu. The constructor builds the designer controls, then configures
 * them, wires events and registers module handlers; the first full paint hands the panel to the
 * tree list's LoadData as its ITreeListHost. Loading, opening, removing, marking, associating and
 * previewing are all delegated to worker objects that share the tree list and the database. Action
 * handlers for Created, Updated, Removed, Refresh and Associate keep the list in step with changes
 * raised elsewhere. Subclasses supply columns and rows through the abstract members and add
 * buttons whose enabled state SetButtons recomputes on each selection change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Config.ClientPrompt;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Client.Icon;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Cache;
using PELDEBEX.Client.Language;
using log4net;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Client.Framework.Background.EventArgs;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using PELDEBEX.Client.Framework.Main.Shell.EventArgs;
using PELDEBEX.Client.Framework.Main.Shell.Types;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;
using DevExpress.Utils;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Library.BaseWorker;
using PELDEBEX.Client.Framework.Default.EventArgs;
using System.IO;
using PELDEBEX.Client.Framework.Default.Types;
using PELDEBEX.Client.Framework.Background.Types;
using PELDEBEX.Library.FormLibrary;
using DevExpress.XtraTreeList.Painter;
using System.Drawing;
using PELDEBEX.Library.CommonLibrary;
using PELDEBEX.Client.Global;

namespace Library.BasePanels
{
    /// <summary>
    /// T must be an IGenericItem; each row in the list is a NewEventArgs&lt;T&gt;, and the
    /// ITreeListHost members further down are what the tree list sees when LoadData is given this
    /// panel.
    /// </summary>
    public abstract class BaseLogPanel<T> : BaseUserControl, ITreeListHost<NewEventArgs<T>> where T : IGenericItem
    {
        #region Fields

        /// <summary>
        /// Built in a static initializer, so the current method is the type initializer and
        /// DeclaringType is BaseLogPanel&lt;T&gt;, not the subclass; each closed T gets its own
        /// static field.
        /// </summary>
        private static readonly ILog m_logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Module key that receives Attach and Detach actions for the preview; it is fixed once the
        /// constructor sets it.
        /// </summary>
        private readonly string m_previewModule;
        /// <summary>
        /// Module key used for Loading progress notifications, for open and copy workers and for
        /// clipboard drag items; unlike the preview key, subclasses can change it.
        /// </summary>
        protected string m_viewModule;
        
        /// <summary>
        /// function delegate used for reload
        /// </summary>
        private LoadWorker<T> m_reloadWorker;

        /// <summary>
        /// completed delegate
        /// </summary>
        private CompleteDelegate m_completeDlg;

        /// <summary>
        /// current args
        /// </summary>
        private NewEventArgs<T> m_previewArgs;

        /// <summary>
        /// preview worker
        /// </summary>
        private Library.BasePanels.Components.DownloadWorker<T> m_previewWorker;
        
        /// <summary>
        /// icon index
        /// </summary>
        private readonly int m_iconIndex;

        /// <summary>
        /// load worker
        /// </summary>
        private LoadWorker<T> m_loadWorker;

       /// <summary>
       /// frm main menu
       /// </summary>
        private BarManager m_barManager;
        private Bar m_barMain;
        private BarDockControl barDockControlTop;
        private BarDockControl barDockControlBottom;
        private BarDockControl barDockControlLeft;
        private BarDockControl barDockControlRight;
        /// <summary>
        /// Registered in the bar manager's repository items by InitializeComponent.
        /// </summary>
        private RepositoryItemProgressBar m_progressBar;
        /// <summary>
        /// Assigned to the bar manager as its tooltip controller, so the button hints are shown
        /// through it.
        /// </summary>
        private ToolTipController m_toolTipController;
        /// <summary>
        /// The list itself; protected so subclasses can reach its columns when they implement
        /// SetColName and CustomizeColumns.
        /// </summary>
        protected ctrlBaseTreeList<NewEventArgs<T>> m_lvwList;
        /// <summary>
        /// Popup menu bound to the list in InitControls; every Add* command method links its new
        /// item here as well as on the main bar.
        /// </summary>
        private PopupMenu m_ppuMain;

        /// <summary>
        /// button can execute delegates
        /// </summary>
        private readonly Dictionary<BarButtonItem, Action<BarButtonItem>> m_buttonCanExecute = new Dictionary<BarButtonItem, Action<BarButtonItem>>();

        /// <summary>
        /// button registry
        /// </summary>
        private readonly Dictionary<BarBaseButtonItem, string[]> m_buttonRegistry = new Dictionary<BarBaseButtonItem, string[]>();

        /// <summary>
        /// count worker
        /// </summary>
        private CountWorker<NewEventArgs<T>> m_countWorker;

        /// <summary>
        /// db
        /// </summary>
        private IBaseDB<T> m_database;

        /// <summary>
        /// designer components
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        #endregion

        #region Abstract

        /// <summary>
        /// set column name
        /// </summary>
        protected abstract void SetColName();
       
        /// <summary>
        /// get data rows
        /// </summary>
        /// <param name="log"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        public abstract bool GetDataRow(NewEventArgs<T> log, DataRow row);

        /// <summary>
        /// get data table
        /// </summary>
        /// <returns></returns>
        public abstract DataTable GetDataTable();

        /// <summary>
        /// customize the columns
        /// </summary>
        public abstract void CustomizeColumns();

        #endregion

       
        #region Ctor

        /// <summary>
        /// Order matters: InitializeComponent must create m_lvwList, m_barManager and the bars
        /// before InitControls and InitEvents touch them, and the handlers are registered only once
        /// the controls exist.
        /// </summary>
        protected BaseLogPanel(IBaseDB<T> database, int iconIndex, string viewModule, string previewModule)
        {
            InitializeComponent();

            m_iconIndex = iconIndex;
            m_database = database;
            m_viewModule = viewModule;
            m_previewModule = previewModule;

            // GetCurrentMethod here is this base constructor, so the instance logger is named
            // after BaseLogPanel<T> just like the static one, even for derived panels.
            Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

            InitControls();
            InitEvents();

            RegisterHandlers();
        }

        #region Controls

        /// <summary>
        /// hooks up the controls
        /// </summary>
        private void InitControls()
        {
            // Layout is suspended while the list and bar settings change and is resumed without
            // forcing an immediate layout pass.
            SuspendLayout();

            // bar settings
            m_barManager.Images = ControlIconList.ImageList;

            // treelist settings
            m_lvwList.EnableHighlight = true;
            // The designer sets highlighting and key events off; they are turned on here for every
            // panel, and the tree list's right-click context menu is set to m_ppuMain.
            m_lvwList.EnableKeyEvents = true;
            m_barManager.SetPopupContextMenu(m_lvwList, m_ppuMain);

            // Nodes may be dragged out of the list, but with AllowDrop false nothing can be
            // dropped onto it.
            m_lvwList.OptionsBehavior.DragNodes = true;
            m_lvwList.AllowDrop = false;
            
            ResumeLayout(false);

            // Runs each canExecute registered so far; buttons a subclass adds later get their
            // state at the next SetButtons call, such as on a selection change.
            SetButtons();
        }

        /// <summary>
        /// set button
        /// </summary>
        private void SetButtons()
        {
            // BeginUpdate and EndUpdate batch the changes from all delegates into one bar refresh;
            // the finally block ends the update even if a delegate throws.
            m_barManager.BeginUpdate();
            try
            {
                // The keys are the buttons created by AddCommandButton, each paired with the
                // delegate given there; the delegate receives its own button and is expected to
                // set its state, such as Enabled, from the current selection.
                foreach (var button in m_buttonCanExecute.Keys)
                {
                    var canExecute = m_buttonCanExecute[button];

                    // invoke canExecute
                    canExecute(button);
                }

            }
            finally
            {
                m_barManager.EndUpdate();
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// hooks up the events
        /// </summary>
        private void InitEvents()
        {
            // Loading is deferred until the panel has been painted, rather than happening in the
            // constructor.
            FullyPainted += new EventHandler(BaseLogPanel_FullyPainted);

            // Selection changes rerun the button delegates and may refresh the preview;
            // Enter-style open, delete and highlight keys are routed to Open, Remove and
            // MarkReadUnread.
            m_lvwList.AsyncSelectionChanged += new ctrlBaseTreeList<NewEventArgs<T>>.SelectionChangedDlg(m_lvwList_SelectionChanged);
            m_lvwList.CustomDrawColumnHeader += new DevExpress.XtraTreeList.CustomDrawColumnHeaderEventHandler(m_lvwList_CustomDrawColumnHeader);
            m_lvwList.KeyOpen += new ctrlBaseTreeList<NewEventArgs<T>>.NodeEventDlg(m_lvwList_KeyOpen);
            m_lvwList.KeyDelete += new ctrlBaseTreeList<NewEventArgs<T>>.NodeEventDlg(m_lvwList_KeyDelete);
            m_lvwList.NodesHighlighted += new ctrlBaseTreeList<NewEventArgs<T>>.NodeEventDlg(m_lvwList_NodesHighlighted);

            // LanguageService is static, so this subscription keeps the panel reachable until
            // Dispose removes it.
            LanguageService.OnLanguageChanged += new LanguageChangedDlg(LanguageService_OnLanguageChanged);
        }

        /// <summary>
        /// When first painted, load the data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void BaseLogPanel_FullyPainted(object sender, EventArgs e)
        {
            // Passes this panel as the ITreeListHost, so the tree list can call back into
            // InitArgs, AfterInit and IsArgsVisible.
            m_lvwList.LoadData(this);
        }

        #endregion

        #region Module

        /// <summary>
        /// Register event supported and module data retrive
        /// </summary>
        public override void RegisterHandlers()
        {
            // Subscribes to the preview panel's creation event so a newly created preview gets the
            // focused item at once.
            PELDEBEX.Client.Framework.Events.AddSupportedEvent("Main.PreviewPanel.Modules.ctrlPreview", "Main.PreviewPanel.EventKeys.PreviewPanelCreated", OnPanelCreated);
            // Connection status changes are watched so the list reloads after a finished login.
            ModuleInfoCollection.DefaultModule.AddSupportedEvent("Default.EventKeys.ConnectionStatus", OnConnectionStatus);

            // Each StandardKeys action for item type T is mapped to a handler; every handler
            // returns null because none sends a reply.
            AddSupportedAction<T, StandardKeys>(StandardKeys.Created, OnItemCreated);
            AddSupportedAction<T, StandardKeys>(StandardKeys.Updated, OnItemUpdated);
            AddSupportedAction<T, StandardKeys>(StandardKeys.Removed, OnItemRemoved);
            AddSupportedAction<T, StandardKeys>(StandardKeys.Refresh, OnRefresh);
            AddSupportedAction<T, StandardKeys>(StandardKeys.Associate, OnAssociate);
        }

        /// <summary>
        /// Refresh actions ignore their key, sender and args and just reload.
        /// </summary>
        private EventArgs OnRefresh(string key, object sender, EventArgs e)
        {
            RefreshData();
            return null;
        }

        /// <summary>
        /// refresh data
        /// </summary>
        protected virtual void RefreshData()
        {
            // IfLoading stays true for the reload and is reset in finally, even when creating or
            // running the worker throws.
            m_lvwList.IfLoading = true;

            try
            {
                m_reloadWorker = GetLoadWorker();
                // Same worker factory as InitArgs, but run with a first flag of false instead of
                // true; the count is then reset on m_countWorker, which AfterInit creates, so
                // AfterInit must have run before a refresh.
                m_reloadWorker.Run(false, true, false, PELDEBEX.Client.Global.Global.FrmMain);

                // reset the count
                m_countWorker.ResetCount();
            }
            catch (Exception ex)
            {
                // Failure is both logged and shown to the user with the full exception text, and
                // the panel stays usable.
                m_logger.Error(string.Format("Failed to reload '{0}' list!", ItemName.ToLower()), ex);
                PELDEBEXMessageBox.Show(string.Format("Failed to reload '{0}' list!\r\n{1}", this.ItemName.ToLower(), ex.ToString()));
            }
            finally
            {
                m_lvwList.IfLoading = false;
            }
        }

        /// <summary>
        /// A Preview panel was created
        /// </summary>
        /// <param name="key"></param>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private EventArgs OnPanelCreated(string key, object sender, EventArgs e)
        {
            // this is a clean new attach from the preview
            // no need to call the detach
            Preview();

            // set buttons
            m_lvwList_SelectionChanged(this, null);

            // By now Preview has attached the focused item, or detached when nothing is focused,
            // and button states match the current selection; the null e is accepted because the
            // selection handler never reads its args.
            return null;
        }

        /// <summary>
        /// Adds a button with the specified characteristics to the child panel
        /// </summary>
        /// <param name="captionId"></param>
        /// <param name="hintId"></param>
        /// <param name="iconIndex"></param>
        /// <param name="showCaption"></param>
        /// <param name="beginGroup"></param>
        /// <param name="onExecute"></param>
        /// <param name="onCanExecute"></param>
        /// <returns></returns>
        protected BarButtonItem AddCommandButton(string captionId, string hintId, int iconIndex, bool showCaption,
                                                 bool beginGroup, Action onExecute, Action<BarButtonItem> canExecute)
        {
            // Creates the button, adds it to the bar manager, the main bar and the popup menu, and
            // records its language ids and canExecute delegate for ChangeUILanguage and
            // SetButtons.
            BarButtonItem button = new BarButtonItem();
            // An empty captionId leaves the caption unset, giving an icon-only button; the hint is
            // always looked up.
            if (!string.IsNullOrEmpty(captionId))
                button.Caption = LanguageService.GetString(captionId);
            button.Hint = LanguageService.GetString(hintId);
            button.ImageIndex = iconIndex;
            // Enabled is checked again at click time so a disabled button never runs onExecute;
            // the wait cursor is restored in finally even if onExecute throws.
            button.ItemClick += delegate
                                    {
                                        Cursor originalCursor = Cursor.Current;
                                        Cursor.Current = Cursors.WaitCursor;
                                        try
                                        {
                                            // check for enabled
                                            if (button.Enabled)
                                                // invoke
                                                onExecute();
                                        }finally
                                        {
                                            Cursor.Current = originalCursor;
                                        }
                                    };
            m_barManager.Items.Add(button);
            // With showCaption the link shows caption and glyph, otherwise the standard style.
            var persistInfo = new LinkPersistInfo(BarLinkUserDefines.PaintStyle, button,
                                             showCaption ? BarItemPaintStyle.CaptionGlyph : BarItemPaintStyle.Standard);
            persistInfo.BeginGroup = beginGroup;
            m_barMain.LinksPersistInfo.Add(persistInfo);
            m_ppuMain.ItemLinks.Add(button);

            // Stored as a two-element array: ids[0] is the caption id and ids[1] the hint id, read
            // in that order by ChangeUILanguage.
            m_buttonRegistry.Add(button, new[] { captionId, hintId });
            m_buttonCanExecute.Add(button, canExecute);
            
            return button;
        }

        /// <summary>
        /// Adds a button with the specified characteristics to the child panel
        /// </summary>
        /// <param name="iconIndex"></param>
        /// <param name="showCaption"></param>
        /// <param name="beginGroup"></param>
        /// <param name="onExecute"></param>
        /// <param name="onCanExecute"></param>
        /// <returns></returns>
        protected BarEditItem AddCommandItem(string[] items, string captionId, string hintId, int iconIndex, bool showCaption,
                                                 bool beginGroup, string editValue, Action onExecute, Action<BarEditItem> canExecute)
        {
            // Builds a checked combo box on the toolbar whose items carry distinct bit values, and
            // runs onExecute whenever its edit value changes.
            BarEditItem button = new BarEditItem();
            RepositoryItemCheckedComboBoxEdit comboBox = new RepositoryItemCheckedComboBoxEdit();

            // Values double per item, so each item owns one bit: three items get 1, 2 and 4, and
            // checking the first and third makes a combination unique to that pair.
            int value = 1;
            foreach (var item in items)
            {
                comboBox.Items.Add(new CheckedListBoxItem(value, item));
                value *= 2;
            }

            comboBox.SelectAllItemVisible = false;
            button.Edit = comboBox;
            button.Caption = LanguageService.GetString(captionId);
            button.Hint = LanguageService.GetString(hintId);
            button.ImageIndex = iconIndex;
            // The item's own PaintStyle follows showCaption, while the bar link below is always
            // Caption style.
            button.PaintStyle = showCaption ? BarItemPaintStyle.Caption : BarItemPaintStyle.Standard;

            // The initial edit value is set before the change handler is attached, so it does not
            // trigger onExecute.
            button.EditValue = editValue;
            button.Width = 150;
            // As with command buttons, onExecute runs only while the item is enabled and the
            // cursor is restored in finally.
            button.EditValueChanged += delegate
            {
                Cursor originalCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    // check for enabled
                    if (button.Enabled)
                        // invoke
                        onExecute();
                }
                finally
                {
                    Cursor.Current = originalCursor;
                }
            };
            // Edit items are not put into m_buttonRegistry or m_buttonCanExecute, so
            // ChangeUILanguage and SetButtons do not touch them.
            m_barManager.Items.Add(button);
            var persistInfo = new LinkPersistInfo(BarLinkUserDefines.PaintStyle, button,
                                             BarItemPaintStyle.Caption);
            persistInfo.BeginGroup = beginGroup;
            m_barMain.LinksPersistInfo.Add(persistInfo);
            m_ppuMain.ItemLinks.Add(button);

            return button;
        }

        /// <summary>
        /// add the command checkedlist box
        /// </summary>
        /// <param name="captionId"></param>
        /// <param name="hintId"></param>
        /// <param name="iconIndex"></param>
        /// <param name="showCaption"></param>
        /// <param name="beginGroup"></param>
        /// <returns></returns>
        protected BarEditItem AddCommandCheckedListBox(string captionId, string hintId, int iconIndex, bool showCaption, bool beginGroup)
        {
            // Unlike AddCommandItem, no items or change handler are attached; the caller fills the
            // list and wires events through the returned item.
            BarEditItem button = new BarEditItem();
            RepositoryItemCheckedComboBoxEdit comboBox = new RepositoryItemCheckedComboBoxEdit();
            // Shows the "select all" entry, which AddCommandItem hides.
            comboBox.SelectAllItemVisible = true;
            button.Edit = comboBox;
            button.Caption = LanguageService.GetString(captionId);
            button.Hint = LanguageService.GetString(hintId);
            button.ImageIndex = iconIndex;
            button.PaintStyle = showCaption ? BarItemPaintStyle.Caption : BarItemPaintStyle.Standard;

            button.Width = 150;
            m_barManager.Items.Add(button);
            var persistInfo = new LinkPersistInfo(BarLinkUserDefines.PaintStyle, button,
                                             BarItemPaintStyle.Caption);
            persistInfo.BeginGroup = beginGroup;
            m_barMain.LinksPersistInfo.Add(persistInfo);
            m_ppuMain.ItemLinks.Add(button);

            return button;
        }

        /// <summary>
        /// add the command listbox
        /// </summary>
        /// <param name="captionId"></param>
        /// <param name="hintId"></param>
        /// <param name="iconIndex"></param>
        /// <param name="showCaption"></param>
        /// <param name="beginGroup"></param>
        /// <returns></returns>
        protected BarEditItem AddCommandListBox(string captionId, string hintId, int iconIndex, bool showCaption, bool beginGroup)
        {
            // Plain single-choice combo box; as with the checked list, items and handlers are left
            // to the caller.
            BarEditItem button = new BarEditItem();
            RepositoryItemComboBox comboBox = new RepositoryItemComboBox();
            button.Edit = comboBox;
            button.Caption = LanguageService.GetString(captionId);
            button.Hint = LanguageService.GetString(hintId);
            button.ImageIndex = iconIndex;
            button.PaintStyle = showCaption ? BarItemPaintStyle.Caption : BarItemPaintStyle.Standard;

            button.Width = 150;
            m_barManager.Items.Add(button);
            var persistInfo = new LinkPersistInfo(BarLinkUserDefines.PaintStyle, button,
                                             BarItemPaintStyle.Caption);
            persistInfo.BeginGroup = beginGroup;
            m_barMain.LinksPersistInfo.Add(persistInfo);
            m_ppuMain.ItemLinks.Add(button);

            return button;
        }

        /// <summary>
        /// Set by subclasses to the buttons that open and remove items; the key handlers act only
        /// when these are set and enabled, so keys follow the same state as the toolbar.
        /// </summary>
        protected BarButtonItem OpenButton { get; set; }
        protected BarButtonItem RemoveButton { get; set; }

        /// <summary>
        /// on selection changed
        /// </summary>
        /// <param name="objects"></param>
        /// <param name="e"></param>
        private void m_lvwList_SelectionChanged(object sender, EventArgs e)
        {
            // Buttons are updated first so their state matches the new selection; preview runs
            // only when exactly one row is selected, so an empty or multiple selection leaves the
            // current preview as it is.
            SetButtons();

            // check for preview
            if (m_lvwList.Selection != null && m_lvwList.Selection.Count == 1)
            {
                // preview
                Preview();
            }
        }

        /// <summary>
        /// open keydown
        /// </summary>
        /// <param name="objects"></param>
        /// <param name="e"></param>
        private void m_lvwList_KeyOpen(object sender, IList<NewEventArgs<T>> objects, KeyEventArgs e)
        {
            // Open runs only if OpenButton exists and is enabled, so the key never does more than
            // the button allows.
            Cursor originalCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                if (OpenButton != null && OpenButton.Enabled)
                    Open();
            }
            finally
            {
                Cursor.Current = originalCursor;
            }
        }

        /// <summary>
        /// delete
        /// </summary>
        /// <param name="objects"></param>
        /// <param name="e"></param>
        private void m_lvwList_KeyDelete(object sender, IList<NewEventArgs<T>> objects, KeyEventArgs e)
        {
            Cursor originalCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // Same rule as the open key: Remove runs only when RemoveButton exists and is
                // enabled.
                if (RemoveButton != null && RemoveButton.Enabled)
                    Remove();
            }
            finally
            {
                Cursor.Current = originalCursor;
            }
        }

        /// <summary>
        /// highlight off
        /// </summary>
        /// <param name="objects"></param>
        /// <param name="e"></param>
        private void m_lvwList_NodesHighlighted(object sender, IList<NewEventArgs<T>> objects, KeyEventArgs e)
        {
            // The highlighted nodes are copied into a new list so the worker gets its own list
            // rather than the one the tree list passed in.
            List<NewEventArgs<T>> selectedList = new List<NewEventArgs<T>>();
            for (int i = 0; i < objects.Count; i++)
            {
                selectedList.Add(objects[i]);
            }

            MarkReadUnread(selectedList);
        }

        /// <summary>
        /// Paints the panel's icon over the header of each unsorted column that DrawIcon accepts; a
        /// null column or a sorted column keeps the default drawing, so sort glyphs stay visible.
        /// </summary>
        private void m_lvwList_CustomDrawColumnHeader(object sender, CustomDrawColumnHeaderEventArgs e)
        {
            try
            {
                // exit
                if (e.Column == null)
                    return;

                // sorted?? exit
                if (e.Column.SortOrder != SortOrder.None)
                    return;

                // excluded?
                if (!DrawIcon(e.Column))
                    return;

                // else change it
                e.Painter.DrawObject(e.ObjectArgs);
                // The default header is drawn first and the icon at m_iconIndex is then placed
                // unscaled at the caption's top-left; Handled stops the tree list drawing over it.
                e.Graphics.DrawImageUnscaled(ControlIconList.ImageList.Images[m_iconIndex], e.CaptionRect.Location);
                e.Handled = true;
            }
            catch (Exception ex)
            {
                // Painting errors are only logged so a bad header draw never breaks the paint
                // cycle.
                m_logger.Error(ex);
            }
        }

        /// <summary>
        /// allow for icon
        /// </summary>
        /// <param name="treeListColumn"></param>
        /// <returns></returns>
        protected virtual bool DrawIcon(TreeListColumn treeListColumn)
        {
            // Default lets every column carry the icon; subclasses return false for columns that
            // should keep a plain header.
            return true;
        }

        /// <summary>
        /// language changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="newLanguage"></param>
        private void LanguageService_OnLanguageChanged(object sender, string newLanguage)
        {
            // The event may be raised off the UI thread, so the update is queued to the control's
            // thread with BeginInvoke; on the UI thread it runs at once.
            if (InvokeRequired)
                BeginInvoke(
                    (Action)(ChangeUILanguage));
            else
                ChangeUILanguage();
        }

        /// <summary>
        /// changes the language
        /// </summary>
        private void ChangeUILanguage()
        {
            // set button captions
            foreach (BarButtonItem button in m_buttonRegistry.Keys)
            {
                // get path to this child panel
                string[] ids = m_buttonRegistry[button];
                // Captions and hints are looked up again from the stored ids in the new language;
                // after buttons, SetColName renames the columns.
                button.Caption = LanguageService.GetString(ids[0]);
                button.Hint = LanguageService.GetString(ids[1]);
            }

            // set column names
            SetColName();
        }

        /// <summary>
        /// Performs a preview action on the PreviewPanel (without retrieval of the file)
        /// </summary>
        protected virtual void Preview()
        {
            // The focused row is remembered in m_previewArgs, which the progress handler reads
            // while a download runs.
            NewEventArgs<T> args = m_lvwList.FocusedArgs;
            m_previewArgs = args;

            // ok, set to default
            if (args == null || Disk.IsValidFile(args.BinaryFilePath))
            {
                // cancel worker?
                if (m_previewWorker != null && m_previewWorker.InProgress)
                    m_previewWorker.Cancel();

                // No focus means detach; a file already on disk is attached straight away, after
                // cancelling any download still in progress for an earlier row.
                _Preview(args);
            }
            else
            {
                // The download worker is created lazily and its three events are wired once per
                // instance; WorkerCompleted clears the field, so the next download builds a fresh
                // worker.
                if (m_previewWorker == null)
                {
                    // create worker
                    // create worker to download binary file
                    m_previewWorker = new Library.BasePanels.Components.DownloadWorker<T>(m_lvwList, m_database, ItemType);
                    m_previewWorker.WorkerCompleted += new AsyncWorker<IList<NewEventArgs<T>>, IList<NewEventArgs<T>>>.WorkerCompletedDelegate(m_previewWorker_WorkerCompleted);
                    m_previewWorker.WorkerException += new AsyncWorker<IList<NewEventArgs<T>>, IList<NewEventArgs<T>>>.WorkerExceptionDelegate(m_previewWorker_WorkerException);
                    m_previewWorker.WorkerProgress += new AsyncWorker<IList<NewEventArgs<T>>, IList<NewEventArgs<T>>>.WorkerProgressDelegate(m_previewWorker_WorkerProgress);
                }

                // then call
                try
                {
                    // Shell load
                    m_previewWorker.BeginRun(
                        new List<NewEventArgs<T>>() { args }, false, false, null);
                }
                catch (Exception ex)
                {
                    // A failure to start the download is logged and shown with the caption from
                    // the language service; the preview is left as it was.
                    m_logger.Error(ex);

                    // error
                    string msgTitle = LanguageService.GetString("Common.Message.PreviewFailed.Caption");
                    PELDEBEXMessageBox.Show(ex.Message, msgTitle);
                }
            }
        }

        /// <summary>
        /// preview progress
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="current"></param>
        /// <param name="total"></param>
        /// <param name="message"></param>
        private void m_previewWorker_WorkerProgress(object sender, long current, long total, string message)
        {
            // Small downloads raise no progress: a total of 40000 returns here, while a total of
            // 60000 sends Loading with its current and total counts.
            if (total < 51200L)
                return;

            // Progress carries the item's friendly file name and timestamp and goes to the view
            // module, not to the preview module.
            LoadingEventArgs<T> e = new LoadingEventArgs<T>(m_previewArgs.Item.BinaryFileFriendlyName, m_previewArgs.Item.ItemTimestamp, total, current);
            Actions.PerformAction<T, StandardKeys>(m_viewModule, StandardKeys.Loading, this, e);
        }

        /// <summary>
        /// worker exception
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ex"></param>
        private void m_previewWorker_WorkerException(object sender, Exception ex)
        {
            // Download errors are shown as an error box owned by this panel, under the
            // preview-failed caption.
            string msgTitle = LanguageService.GetString("Common.Message.PreviewFailed.Caption");
            PELDEBEXMessageBox.Show(this, ex.Message, msgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// completed worker
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ifSuccessful"></param>
        /// <param name="ret"></param>
        private void m_previewWorker_WorkerCompleted(object sender, bool ifSuccessful, IList<NewEventArgs<T>> ret)
        {
            // Clearing the worker before marshaling means a later Preview creates a new one; on
            // success OnComplete attaches the first returned row, or detaches when the list is
            // empty, and on failure it does nothing.
            m_previewWorker = null;
            if (InvokeRequired)
            {
                // The delegate is created once and reused for each completion marshaled to the UI
                // thread.
                if (m_completeDlg == null)
                    m_completeDlg = new CompleteDelegate(OnComplete);

                this.BeginInvoke(
                    m_completeDlg, new object[] { ifSuccessful, ret });
            }
            else
                OnComplete(ifSuccessful, ret);
        }

        /// <summary>
        /// on complete
        /// </summary>
        /// <param name="obj"></param>
        private void OnComplete(bool ifSuccessful, IList<NewEventArgs<T>> ret)
        {
            // error
            if (!ifSuccessful)
                return;

            // shell
            _Preview(ret.Count == 0 ? null : ret[0]);
        }

        /// <summary>
        /// module status
        /// </summary>
        /// <param name="key"></param>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private EventArgs OnConnectionStatus(string key, object sender, EventArgs e)
        {
            // Only FinishedLogin is handled; any other status returns null at once. After a login
            // the progress form, if given, is stepped with a localized message, and RefreshData is
            // queued with BeginInvoke so this handler returns first and the progress form keeps
            // updating.
            ConnectionStatusEventArgs args = (ConnectionStatusEventArgs)e;

            // connected?
            if (args.Connected != ConnectionStatus.FinishedLogin)
                return null;

            // just logged in
            Logger.DebugFormat("Reloading {0} list...", ItemName.ToLower());

            // set progress bar
            if (args.FrmProgress != null)
                args.FrmProgress.step(string.Format(LanguageService.GetString("Progress.Relogin.4"),
                    ItemName.ToLower()));

            // refresh, need to on a seperate thread (otherwise it will stop the progress bar from being updated
            BeginInvoke((MethodInvoker)delegate()
            {
                // force the reload anyway
                RefreshData();
            });

            return null;
        }

        /// <summary>
        /// shell preview
        /// </summary>
        /// <param name="args"></param>
        private void _Preview(NewEventArgs<T> args)
        {
            // ok
            if (args != null)
            {
                // A non-null row is attached to the preview module; null sends Detach, which
                // clears the preview.
                Logger.DebugFormat("onComplete: loading preview '{0}'...", m_previewArgs.BinaryFilePath);
                Actions.PerformAction<T, StandardKeys>(m_previewModule, StandardKeys.Attach, this, args);
            }
            else
            {
                Logger.Debug("onComplete: reset preview...");
                Actions.PerformAction<T, StandardKeys>(m_previewModule, StandardKeys.Detach, this, null);
            }
        }

        #endregion

        #endregion

        #region Protected Methods

        /// <summary>
        /// gets the copy worker
        /// </summary>
        /// <returns></returns>
        protected virtual Library.BasePanels.Components.CopyWorker<T> GetCopyWorker()
        {
            // Virtual factory so subclasses can supply a different copy worker; this one gets the
            // list, database, item type and view module.
            return new Library.BasePanels.Components.CopyWorker<T>(this.m_lvwList, m_database, ItemType, null, m_viewModule);
        }

        /// <summary>
        /// copies the dragging items and sends notification
        /// </summary>
        protected virtual void Copy()
        {
            // only way to keep it attached to this module
            DataObject obj = new DataObject();

            // The drag item holds the view module and a snapshot array of the selected rows,
            // stored under its own type as the data format.
            DragItem<T> item = new DragItem<T>(m_viewModule, m_lvwList.SelectionArgs.ToArray());

            // set data
            obj.SetData(typeof(DragItem<T>), item);

            // Passing true asks the clipboard to keep the data after the application exits.
            Clipboard.SetDataObject(obj, true);
        }

        /// <summary>
        /// opens the item
        /// </summary>
        protected void Open()
        {
            // The selection is taken once before the worker is built, so the worker opens the rows
            // selected at call time.
            IList<NewEventArgs<T>> args = m_lvwList.SelectionArgs;
            try
            {
                Library.BasePanels.Components.OpenWorker<T> worker 
                    = new Library.BasePanels.Components.OpenWorker<T>(m_lvwList, m_database, ItemType, m_viewModule);
                // The worker opens the rows against the main form; any exception is logged and
                // shown with the open-failed caption, and nothing else is rolled back.
                worker.Run(args, true, true, PELDEBEX.Client.Global.Global.FrmMain);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to open items!", ex);

                // error
                string msgTitle = LanguageService.GetString("Common.Message.OpenFailed.Caption");
                PELDEBEXMessageBox.Show(this, ex.Message, msgTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// removes the item
        /// </summary>
        protected void Remove()
        {
            // Confirmation depends on count: with a threshold of 5, removing 3 rows proceeds at
            // once, while removing 5 or more asks, and any answer other than Yes cancels.
            IList<NewEventArgs<T>> selArgs = m_lvwList.SelectionArgs;

            // confirm
            if(selArgs.Count >= Prompt.LogItemsConfirmDelete)
                if(PELDEBEXMessageBox.Show(this, string.Format("Are you sure you want to delete selected {0} {1}?", selArgs.Count,
            	ItemNamePlural.ToLower()), "Confirm Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
					return;

        	try
            {
                // The remove worker gets the list and item type but not the database, unlike the
                // open and copy workers.
                Library.BasePanels.Components.RemoveWorker<T> worker = new Library.BasePanels.Components.RemoveWorker<T>(m_lvwList, ItemType);
                worker.Run(selArgs);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to remove items!", ex);

                // error
                string msgTitle = LanguageService.GetString("Common.Message.RemoveFailed.Caption");
                PELDEBEXMessageBox.Show(this, ex.Message, msgTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// mark the read status
        /// </summary>
        /// <param name="args"></param>
        private void MarkReadUnread(IList<NewEventArgs<T>> args)
        {
            try
            {
                // Marks the given rows through a worker; failures are logged and shown with the
                // mark-read caption.
                Library.BasePanels.Components.MarkReadWorker<T> worker = new Library.BasePanels.Components.MarkReadWorker<T>(m_lvwList, ItemType);
                worker.Run(args);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to mark read items!", ex);

                // error
                string msgTitle = LanguageService.GetString("Common.Message.MarkReadUnreadFailed.Caption");
                PELDEBEXMessageBox.Show(this, ex.Message, msgTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        #endregion


        #region Properties

        /// <summary>
        /// main logger
        /// </summary>
        protected ILog Logger { get; private set; }

        /// <summary>
        /// count worker
        /// </summary>
        private CountWorker<NewEventArgs<T>> CountWorker
        {
            // Wraps m_countWorker, which stays null until AfterInit assigns it.
            get { return m_countWorker; }
            set { m_countWorker = value; }
        }

        /// <summary>
        /// server
        /// </summary>
        protected IClientImpl Server
        {
            get
            {
                // Reads the shared server provider on each access; nothing is cached here.
                return ServerProvider.Server;
            }
        }

        /// <summary>
        /// base db
        /// </summary>
        protected IBaseDB<T> Database
        {
            // The setter swaps the database for later workers; workers already created keep the
            // one they were given.
            get { return m_database; }
            set { m_database = value;}
        }

        /// <summary>
        /// item type
        /// </summary>
        protected virtual ItemType ItemType
        {
            get
            {
                // Default is ItemType.None; subclasses override it, and the value is passed to
                // every worker, request and count this panel creates.
                return PELDEBEX.ServerCluster.Common.ItemType.None;
            }
        }

        /// <summary>
        /// item name
        /// </summary>
        protected virtual string ItemName
        {
            get
            {
                // Placeholder used in log and message text unless a subclass overrides it.
                return "<undefined>";
            }
        }

        /// <summary>
        /// item name plural
        /// </summary>
        protected virtual string ItemNamePlural
        {
            get
            {
                // Plural used in the remove confirmation, for example "delete selected 3 items"
                // once overridden.
                return "<undefined>";
            }
        }

        /// <summary>
        /// selected items
        /// </summary>
        protected IList<NewEventArgs<T>> Selection
        {
            // Live view of the list's selection, read anew on each access.
            get { return m_lvwList.SelectionArgs; }
        }

        /// <summary>
        /// icon index
        /// </summary>
        public int IconIndex
        {
            // The icon drawn into column headers and fixed at construction.
            get { return m_iconIndex; }
        }

        /// <summary>
        /// treelist
        /// </summary>
        public ctrlBaseTreeList<NewEventArgs<T>> TreeList
        {
            // Exposes the list so other code can reach the same control subclasses use through
            // m_lvwList.
            get { return m_lvwList; }
        }

        #endregion

        #region ITreeListHost<NewEventArgs<T>> Members

        /// <summary>
        /// inti the argsments
        /// </summary>
        public virtual void InitArgs()
        {
            // try load data
            try
            {
                // The worker is kept in m_loadWorker and run with a first flag of true, the only
                // difference from the RefreshData call; errors name ItemType, not ItemName.
                m_loadWorker = GetLoadWorker();
                m_loadWorker.Run(true, true, false, PELDEBEX.Client.Global.Global.FrmMain);
            }
            catch (Exception ex)
            {
                m_logger.Error(string.Format("Failed to load '{0}' list!", ItemType.ToString().ToLower()), ex);
                PELDEBEXMessageBox.Show(string.Format("Failed to load '{0}' list!\r\n{1}", this.ItemType.ToString().ToLower(), ex.ToString()));
            }
        }

        /// <summary>
        /// after addargs
        /// </summary>
        public void AfterInit()
        {
            // Runs after the rows are added: names columns, creates and resets the count worker,
            // focuses the first row and reapplies the filter; any failure is logged and shown as a
            // load failure.
            try
            {
                // set names
                SetColName();

                // seet
                CountWorker = new CountWorker<NewEventArgs<T>>(ItemType, m_lvwList);
                // The count worker is created here, so RefreshData's count reset only works once
                // AfterInit has run.
                CountWorker.ResetCount();

                // move to top
                m_lvwList.MoveFocusToTop();

                // need to call a filter because the treelist isn't set up yet
                m_lvwList.RefreshFilter();

            }
            catch (Exception ex)
            {
                m_logger.Error(string.Format("Failed to load '{0}' list!", ItemType.ToString().ToLower()), ex);
                PELDEBEXMessageBox.Show(string.Format("Failed to load '{0}' list!\r\n{1}", this.ItemType.ToString().ToLower(), ex.ToString()));
            }
        }

        /// <summary>
        /// note are all visible
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public virtual bool IsArgsVisible(NewEventArgs<T> args)
        {
            // Rows are shown only when IsKnown is true; subclasses may widen or narrow this.
            return args.IsKnown;
        }

        /// <summary>
        /// always is false here
        /// </summary>
        /// <returns></returns>
        public virtual bool IsFilteringAllowed()
        {
            // Filtering is off by default; subclasses override to allow it.
            return false;
        }

        /// <summary>
        /// gets the load worker
        /// </summary>
        /// <returns></returns>
        protected virtual LoadWorker<T> GetLoadWorker()
        {
            // Passes this panel as host, so the worker reports rows back through the ITreeListHost
            // members.
            return new LoadWorker<T>(this, m_database, ItemType);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// customize the image column
        /// </summary>
        protected virtual void CustomizeImageColumn(string columnName)
        {
            // Makes a 20-pixel, fixed, read-only picture column with a one-space caption that
            // users cannot sort, size, move or hide; the column must already exist under
            // columnName.
            var ctrl = new RepositoryItemPictureEdit()
            {
                BorderStyle = BorderStyles.NoBorder,
                SizeMode = PictureSizeMode.Clip,
                Name = "picNote_" + columnName
            };

            // Each column gets its own picture editor, named after the column.
            m_lvwList.Columns[columnName].ColumnEdit = ctrl;
            m_lvwList.Columns[columnName].Caption = " ";
            m_lvwList.Columns[columnName].Width = 20;
            m_lvwList.Columns[columnName].OptionsColumn.AllowEdit = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowFocus = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowMove = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowMoveToCustomizationForm = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowSize = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowSort = false;
            m_lvwList.Columns[columnName].OptionsColumn.FixedWidth = true;
            m_lvwList.Columns[columnName].OptionsColumn.ReadOnly = true;
            m_lvwList.Columns[columnName].OptionsColumn.ShowInCustomizationForm = false;
        }

        /// <summary>
        /// customize the datetime format
        /// </summary>
        protected void CustomizeDateColumn(string columnName, string captionLanguageId)
        {
            // "g" is the standard short date plus short time pattern, so the shown text follows
            // the current culture.
            m_lvwList.Columns[columnName].Caption = LanguageService.GetString(captionLanguageId);
            m_lvwList.Columns[columnName].Format.FormatType = FormatType.DateTime;
            m_lvwList.Columns[columnName].Format.FormatString = "g";
        }

        /// <summary>
        /// customize the progress column
        /// </summary>
        protected void CustomizeProgressColumn(string columnName, string caption)
        {
            // Cells show a percentage progress bar in the broken style, titled with its value, in
            // a fixed 60-pixel column.
            var columnEdit = new RepositoryItemProgressBar()
            {
                BorderStyle = BorderStyles.NoBorder,
                Name = "progress_" + columnName,
                PercentView = true,
                ProgressKind = ProgressKind.Horizontal,
                ProgressViewStyle = ProgressViewStyle.Broken,
                ShowTitle = true
            };

            m_lvwList.Columns[columnName].Caption = caption;
            m_lvwList.Columns[columnName].ColumnEdit = columnEdit;
            m_lvwList.Columns[columnName].Width = 60;
            m_lvwList.Columns[columnName].OptionsColumn.AllowEdit = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowFocus = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowMove = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowMoveToCustomizationForm = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowSize = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowSort = false;
            m_lvwList.Columns[columnName].OptionsColumn.FixedWidth = true;
            m_lvwList.Columns[columnName].OptionsColumn.ReadOnly = true;
            m_lvwList.Columns[columnName].OptionsColumn.ShowInCustomizationForm = false;
        }

        /// <summary>
        /// customize the image list
        /// </summary>
        protected void CustomizeImageListColumn(string columnName, ImageList images, IEnumerable<ImageComboBoxItem> items, string caption)
        {
            // Cells map values to images through the given image list and items; unlike image and
            // progress columns, this one can be sized and sorted.
            RepositoryItemImageComboBox columnEdit = new RepositoryItemImageComboBox()
            {
                BorderStyle = BorderStyles.NoBorder,
                Name = "picNote_" + columnName
            };
            // The items are enumerated once into an array when the column is built.
            columnEdit.Items.AddRange(items.ToArray());
            columnEdit.SmallImages = images;

            m_lvwList.Columns[columnName].ColumnEdit = columnEdit;
            m_lvwList.Columns[columnName].Caption = caption;
            m_lvwList.Columns[columnName].OptionsColumn.AllowEdit = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowFocus = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowMove = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowMoveToCustomizationForm = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowSize = true;
            m_lvwList.Columns[columnName].OptionsColumn.AllowSort = true;
            m_lvwList.Columns[columnName].OptionsColumn.FixedWidth = true;
            m_lvwList.Columns[columnName].OptionsColumn.ReadOnly = true;
            m_lvwList.Columns[columnName].OptionsColumn.ShowInCustomizationForm = false;
        }

        /// <summary>
        /// customize the combo column
        /// </summary>
        protected void CustomizeComboListColumn(string columnName, IEnumerable<ComboBoxItem> items, string caption)
        {
            // Same column options as the image list column, but values map to plain combo items
            // with no images.
            RepositoryItemComboBox columnEdit = new RepositoryItemComboBox()
            {
                BorderStyle = BorderStyles.NoBorder,
                Name = "picNote_" + columnName
            };
            columnEdit.Items.AddRange(items.ToArray());

            m_lvwList.Columns[columnName].ColumnEdit = columnEdit;
            m_lvwList.Columns[columnName].Caption = caption;
            m_lvwList.Columns[columnName].OptionsColumn.AllowEdit = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowFocus = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowMove = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowMoveToCustomizationForm = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowSize = true;
            m_lvwList.Columns[columnName].OptionsColumn.AllowSort = true;
            m_lvwList.Columns[columnName].OptionsColumn.FixedWidth = true;
            m_lvwList.Columns[columnName].OptionsColumn.ReadOnly = true;
            m_lvwList.Columns[columnName].OptionsColumn.ShowInCustomizationForm = false;
        }

        /// <summary>
        /// Links entities into the select module
        /// </summary>
        /// <param name="entityItemId"></param>
        protected void LinkClient(EntityBase entity)
        {
            // get subject
            try
            {
                // Looks up the entity item first; only complainant, patient, action and review
                // entities map to a navigation item, and any other type returns without
                // navigating.
                var entityItem = CommonDB.GetEntityItem(entity);

                // get module link
                NavBarItemType type;
                if (entity.EntityType == EntityType.Complainant)
                {
                    type = NavBarItemType.Complainants;
                }
                else if (entity.EntityType == EntityType.Patient)
                {
                    type = NavBarItemType.Patients;
                }
                else if (entity.EntityType == EntityType.Action)
                {
                    type = NavBarItemType.Actions;
                }
                else if (entity.EntityType == EntityType.Review)
                {
                    type = NavBarItemType.Reviews;
                }
                else
                    return;

                // show shell
                SelectItemsArgs args = new SelectItemsArgs(entity.EntityType, new IEntityItem[] { entityItem });
                // The navigation bar is switched first and the business panel then selects the
                // item; errors are logged only, with no message to the user.
                Actions.PerformAction("Main.Shell.Modules.frmMain", "Main.Shell.SupportedKeys.ShowNavBarItem",
                    PELDEBEX.Client.Global.Global.FrmMain, new ShowNavBarItemArgs(type));

                // perform actions
                ModuleInfoCollection.InstanceOf()["Main.BusinessPanel.Modules.ctrlBusinessPanel"].PrimaryModule.PerformAction(
                    "Main.BusinessPanel.SupportedKeys.SelectItems", this, args);
            }
            catch (Exception ex)
            {
                m_logger.Error("Failed to select items!", ex);
            }
        }

        /// <summary>
        /// associate event
        /// </summary>
        /// <param name="key"></param>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private EventArgs OnAssociate(string key, object sender, EventArgs e)
        {
            // The cast is outside the try, so an args object of another type throws to the caller
            // instead of showing the associate error.
            AssociateEventArgs<T> args = (AssociateEventArgs<T>)e;
            try
            {
                Library.BasePanels.Components.AssociateWorker<T> worker = new Library.BasePanels.Components.AssociateWorker<T>(m_lvwList, ItemType);
                worker.Run(args, true, true, PELDEBEX.Client.Global.Global.FrmMain);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to associate!", ex);

                // error
                string msgTitle = LanguageService.GetString("Common.Message.AssociateFailed.Caption");
                PELDEBEXMessageBox.Show(this, ex.Message, msgTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            return null;
        }

        /// <summary>
        /// item was created
        /// </summary>
        protected virtual EventArgs OnItemCreated(string key, object sender, EventArgs e)
        {
            // Only items created by the logged-in user are added; others are ignored.
            var args = (NewEventArgs<T>)e;

            if(args.UserId != PELDEBEX.Client.Global.Global.LoginUserId)
                return null;

            // The row is added first, then a GetSelected request is queued with the background
            // loader keyed by T's type name plus "Loader", so for a T named Note the key is
            // NoteLoader.
            m_lvwList.AddArgs(args);

            // update the request
            List<RequestInfo> items = new List<RequestInfo>();
            items.Add(new RequestInfo(m_lvwList, RequestType.GetSelected, ItemType, args.Item.ItemId, null, args));
            Actions.PerformAction("Background.Modules.BackgroundManager", "Background.SupportedKeys.AddRequests", typeof(T).Name + "Loader",
                                        new RequestEventArgs(items));

            return null;
        }

		/// <summary>
		/// item was updated
		/// </summary>
		protected virtual EventArgs OnItemUpdated(string key, object sender, EventArgs e)
		{
			// Virtual entry point, so subclasses can add to update handling while still calling
			// ItemUpdated.
			return ItemUpdated(key, sender, e);
		}
		
        /// <summary>
        /// item was updated
        /// </summary>
        protected EventArgs ItemUpdated(string key, object sender, EventArgs e)
        {
            // Updates from other users and rows not in the list are ignored.
            var args = (NewEventArgs<T>)e;

            if(args.UserId != PELDEBEX.Client.Global.Global.LoginUserId)
                return null;

            var current = m_lvwList.FindArgs(args.UID);

            // do not exists
            if (current == null)
                return null;

            // Assigned in the else branch and again before the history request, so it is never
            // read unassigned.
            List<RequestInfo> items;

            // check the binary file path to see if it needs to be downloaded and the file overwritten
            if (Disk.IsValidFile(current.BinaryFilePath))
            {
                // delete the file
                File.Delete(current.BinaryFilePath);
                // Deleting the local file and clearing the path makes the next Preview fail the
                // IsValidFile check and download the new file.
                current.BinaryFilePath = null;
            }
            else
            {
                // update the request
                items = new List<RequestInfo>();
                // With no local file, a GetSelected request is queued instead, using the row
                // already in the list.
                items.Add(new RequestInfo(m_lvwList, RequestType.GetSelected, ItemType, current.Item.ItemId, null, current));
                Actions.PerformAction("Background.Modules.BackgroundManager", "Background.SupportedKeys.AddRequests", typeof(T).Name + "Loader",
                    new RequestEventArgs(items));
            }

            // The incoming args replace the listed row's values before the preview is refreshed.
            m_lvwList.UpdateArgs(args, false, true);

            // if it is the currenlty focused, reset the preview
            if (m_lvwList.FocusedArgs != null && m_lvwList.FocusedArgs.UID == current.UID)
            {
                // set preview
                SetButtons();
                // For the focused row, buttons are recomputed and Preview runs again, which
                // downloads the file whose path was just cleared.
                Preview();
            }

            // update the request
            items = new List<RequestInfo>();
            items.Add(new RequestInfo(m_lvwList, RequestType.GetHistory, ItemType, current.Item.ItemId, null, current));
            // A GetHistory request is queued on every handled update, whichever file branch ran.
            Actions.PerformAction("Background.Modules.BackgroundManager", "Background.SupportedKeys.AddRequests", typeof(T).Name + "Loader",
                new RequestEventArgs(items));

            return null;
        }

        /// <summary>
        /// removed
        /// </summary>
        protected EventArgs OnItemRemoved(string key, object sender, EventArgs e)
        {
            // Unlike created and updated, removals are not filtered by user; rows not in the list
            // are ignored.
            var args = (NewEventArgs<T>)e;
            var current = m_lvwList.FindArgs(args.UID);

            // do not exists
            if (current == null)
                return null;

            // check the binary file path to see if it needs to be downloaded and the file overwritten
            if (Disk.IsValidFile(current.BinaryFilePath))
            {
                // delete the file
                File.Delete(current.BinaryFilePath);
                // The local copy is deleted before the row goes, and the preview is detached if
                // the removed row was focused.
                current.BinaryFilePath = null;
            }

            // clear preview
            if (m_lvwList.FocusedArgs != null && m_lvwList.FocusedArgs.UID == current.UID)
                Actions.PerformAction<T, StandardKeys>(m_previewModule, StandardKeys.Detach, this, null);

            // perform normal screen operations
            m_lvwList.RemoveArgs(current);
            return null;
        }

        #endregion

        #region Disposable

        /// <summary>
        /// disposes the control
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Only on managed disposal are the static language event and the module events
            // dropped, so they stop calling into this panel; base.Dispose always runs.
            if (disposing)
            {
                LanguageService.OnLanguageChanged -= LanguageService_OnLanguageChanged;
                ModuleInfoCollection.DefaultModule.RemoveSupportedEvent("Main.PreviewPanel.EventKeys.PreviewPanelCreated", OnPanelCreated);
                ModuleInfoCollection.DefaultModule.RemoveSupportedEvent("Default.EventKeys.ConnectionStatus", OnConnectionStatus);
                if (components != null)
                {
                    // The container owns the bar manager, tooltip controller and popup menu
                    // created with it in InitializeComponent.
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Creates the bar manager, main bar, dock controls, list and popup menu, with BeginInit
        /// and EndInit around their setup; the list fills the panel, is read-only, multi-select and
        /// shows preview rows, with highlighting and key events switched on later by InitControls.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_barManager = new DevExpress.XtraBars.BarManager(this.components);
            this.m_barMain = new DevExpress.XtraBars.Bar();
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.m_progressBar = new DevExpress.XtraEditors.Repository.RepositoryItemProgressBar();
            this.m_toolTipController = new DevExpress.Utils.ToolTipController(this.components);
            this.m_lvwList = new PELDEBEX.Library.BaseTreeList.ctrlBaseTreeList<NewEventArgs<T>>();
            this.m_ppuMain = new DevExpress.XtraBars.PopupMenu(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.m_barManager)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_progressBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_lvwList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_ppuMain)).BeginInit();
            this.SuspendLayout();
            // 
            // m_barManager
            // 
            this.m_barManager.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.m_barMain});
            this.m_barManager.DockControls.Add(this.barDockControlTop);
            this.m_barManager.DockControls.Add(this.barDockControlBottom);
            this.m_barManager.DockControls.Add(this.barDockControlLeft);
            this.m_barManager.DockControls.Add(this.barDockControlRight);
            this.m_barManager.Form = this;
            this.m_barManager.MaxItemId = 13;
            this.m_barManager.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.m_progressBar});
            this.m_barManager.ToolTipController = this.m_toolTipController;
            // 
            // m_barMain
            // 
            this.m_barMain.BarName = "Main";
            this.m_barMain.DockCol = 0;
            this.m_barMain.DockRow = 0;
            this.m_barMain.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.m_barMain.OptionsBar.DisableClose = true;
            this.m_barMain.OptionsBar.DisableCustomization = true;

            this.m_barMain.OptionsBar.RotateWhenVertical = false;
            this.m_barMain.OptionsBar.UseWholeRow = true;
            this.m_barMain.Text = "Main";

            // 
            // m_progressBar
            // 
            this.m_progressBar.Name = "m_progressBar";
            // 
            // m_lvwList
            // 
            this.m_lvwList.Appearance.Empty.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(246)))), ((int)(((byte)(255)))));
            this.m_lvwList.Appearance.Empty.Options.UseBackColor = true;
            this.m_lvwList.Appearance.EvenRow.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(246)))), ((int)(((byte)(255)))));
            this.m_lvwList.Appearance.EvenRow.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(246)))), ((int)(((byte)(255)))));
            this.m_lvwList.Appearance.EvenRow.ForeColor = System.Drawing.Color.Black;
            this.m_lvwList.Appearance.EvenRow.Options.UseBackColor = true;
            this.m_lvwList.Appearance.EvenRow.Options.UseBorderColor = true;
            this.m_lvwList.Appearance.EvenRow.Options.UseForeColor = true;
            this.m_lvwList.Appearance.FocusedCell.BackColor = System.Drawing.Color.White;
            this.m_lvwList.Appearance.FocusedCell.ForeColor = System.Drawing.Color.Black;
            this.m_lvwList.Appearance.FocusedCell.Options.UseBackColor = true;
            this.m_lvwList.Appearance.FocusedCell.Options.UseForeColor = true;
            this.m_lvwList.Appearance.FocusedRow.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(38)))), ((int)(((byte)(109)))), ((int)(((byte)(189)))));
            this.m_lvwList.Appearance.FocusedRow.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(59)))), ((int)(((byte)(139)))), ((int)(((byte)(206)))));
            this.m_lvwList.Appearance.FocusedRow.ForeColor = System.Drawing.Color.White;
            this.m_lvwList.Appearance.FocusedRow.Options.UseBackColor = true;
            this.m_lvwList.Appearance.FocusedRow.Options.UseBorderColor = true;
            this.m_lvwList.Appearance.FocusedRow.Options.UseForeColor = true;
            this.m_lvwList.Appearance.FooterPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(104)))), ((int)(((byte)(184)))), ((int)(((byte)(251)))));
            this.m_lvwList.Appearance.FooterPanel.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(104)))), ((int)(((byte)(184)))), ((int)(((byte)(251)))));
            this.m_lvwList.Appearance.FooterPanel.ForeColor = System.Drawing.Color.Black;
            this.m_lvwList.Appearance.FooterPanel.Options.UseBackColor = true;
            this.m_lvwList.Appearance.FooterPanel.Options.UseBorderColor = true;
            this.m_lvwList.Appearance.FooterPanel.Options.UseForeColor = true;
            this.m_lvwList.Appearance.GroupButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(104)))), ((int)(((byte)(184)))), ((int)(((byte)(251)))));
            this.m_lvwList.Appearance.GroupButton.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(104)))), ((int)(((byte)(184)))), ((int)(((byte)(251)))));
            this.m_lvwList.Appearance.GroupButton.Options.UseBackColor = true;
            this.m_lvwList.Appearance.GroupButton.Options.UseBorderColor = true;
            this.m_lvwList.Appearance.GroupFooter.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(216)))), ((int)(((byte)(254)))));
            this.m_lvwList.Appearance.GroupFooter.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(216)))), ((int)(((byte)(254)))));
            this.m_lvwList.Appearance.GroupFooter.ForeColor = System.Drawing.Color.Black;
            this.m_lvwList.Appearance.GroupFooter.Options.UseBackColor = true;
            this.m_lvwList.Appearance.GroupFooter.Options.UseBorderColor = true;
            this.m_lvwList.Appearance.GroupFooter.Options.UseForeColor = true;
            this.m_lvwList.Appearance.HideSelectionRow.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(105)))), ((int)(((byte)(170)))), ((int)(((byte)(225)))));
            this.m_lvwList.Appearance.HideSelectionRow.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(83)))), ((int)(((byte)(155)))), ((int)(((byte)(215)))));
            this.m_lvwList.Appearance.HideSelectionRow.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(246)))), ((int)(((byte)(255)))));
            this.m_lvwList.Appearance.HideSelectionRow.Options.UseBackColor = true;
            this.m_lvwList.Appearance.HideSelectionRow.Options.UseBorderColor = true;
            this.m_lvwList.Appearance.HideSelectionRow.Options.UseForeColor = true;
            this.m_lvwList.Appearance.HorzLine.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(104)))), ((int)(((byte)(184)))), ((int)(((byte)(251)))));
            this.m_lvwList.Appearance.HorzLine.Options.UseBackColor = true;
            this.m_lvwList.Appearance.OddRow.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(247)))), ((int)(((byte)(251)))), ((int)(((byte)(255)))));
            this.m_lvwList.Appearance.OddRow.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(247)))), ((int)(((byte)(251)))), ((int)(((byte)(255)))));
            this.m_lvwList.Appearance.OddRow.ForeColor = System.Drawing.Color.Black;
            this.m_lvwList.Appearance.OddRow.Options.UseBackColor = true;
            this.m_lvwList.Appearance.OddRow.Options.UseBorderColor = true;
            this.m_lvwList.Appearance.OddRow.Options.UseForeColor = true;
            this.m_lvwList.Appearance.Preview.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(83)))), ((int)(((byte)(155)))), ((int)(((byte)(215)))));
            this.m_lvwList.Appearance.Preview.Options.UseForeColor = true;
            this.m_lvwList.Appearance.Row.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(247)))), ((int)(((byte)(251)))), ((int)(((byte)(255)))));
            this.m_lvwList.Appearance.Row.ForeColor = System.Drawing.Color.Black;
            this.m_lvwList.Appearance.Row.Options.UseBackColor = true;
            this.m_lvwList.Appearance.Row.Options.UseForeColor = true;
            this.m_lvwList.Appearance.SelectedRow.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(83)))), ((int)(((byte)(155)))), ((int)(((byte)(215)))));
            this.m_lvwList.Appearance.SelectedRow.ForeColor = System.Drawing.Color.White;
            this.m_lvwList.Appearance.SelectedRow.Options.UseBackColor = true;
            this.m_lvwList.Appearance.SelectedRow.Options.UseForeColor = true;
            this.m_lvwList.Appearance.TreeLine.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(59)))), ((int)(((byte)(133)))), ((int)(((byte)(195)))));
            this.m_lvwList.Appearance.TreeLine.Options.UseBackColor = true;
            this.m_lvwList.Appearance.VertLine.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(104)))), ((int)(((byte)(184)))), ((int)(((byte)(251)))));
            this.m_lvwList.Appearance.VertLine.Options.UseBackColor = true;
            this.m_lvwList.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.m_lvwList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_lvwList.EnableHighlight = false;
            this.m_lvwList.EnableKeyEvents = false;
            this.m_lvwList.IfLoading = false;
            this.m_lvwList.Location = new System.Drawing.Point(0, 0);
            this.m_lvwList.Name = "m_lvwList";
            this.m_lvwList.OptionsBehavior.AutoMoveRowFocus = true;
            this.m_lvwList.OptionsBehavior.Editable = false;
            this.m_lvwList.OptionsBehavior.MoveOnEdit = false;
            this.m_lvwList.OptionsBehavior.ResizeNodes = false;
            this.m_lvwList.OptionsMenu.EnableColumnMenu = false;
            this.m_lvwList.OptionsMenu.EnableFooterMenu = false;
            this.m_lvwList.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.m_lvwList.OptionsSelection.MultiSelect = true;
            this.m_lvwList.OptionsView.AutoCalcPreviewLineCount = true;
            this.m_lvwList.OptionsView.EnableAppearanceEvenRow = true;
            this.m_lvwList.OptionsView.EnableAppearanceOddRow = true;
            this.m_lvwList.OptionsView.ShowButtons = false;
            this.m_lvwList.OptionsView.ShowFocusedFrame = false;
            this.m_lvwList.OptionsView.ShowIndicator = false;
            this.m_lvwList.OptionsView.ShowPreview = true;
            this.m_lvwList.OptionsView.ShowRoot = false;
            this.m_lvwList.OptionsView.ShowVertLines = false;
            this.m_lvwList.ShowButtonMode = DevExpress.XtraTreeList.ShowButtonModeEnum.ShowForFocusedCell;
            this.m_lvwList.Size = new System.Drawing.Size(392, 208);
            this.m_lvwList.TabIndex = 9;
            // 
            // m_ppuMain
            // 
            this.m_ppuMain.Manager = this.m_barManager;
            this.m_ppuMain.Name = "m_ppuMain";
            // 
            // ctrlNoteLog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_lvwList);
            this.Controls.Add(this.barDockControlTop);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Name = "ctrlNoteLog";
            this.Size = new System.Drawing.Size(392, 208);
            ((System.ComponentModel.ISupportInitialize)(this.m_barManager)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_progressBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_lvwList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_ppuMain)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #region Delegates

        /// <summary>
        /// Used for the cached m_completeDlg that marshals OnComplete; OnComplete's IList parameter
        /// accepts the List in this signature.
        /// </summary>
        private delegate void CompleteDelegate(bool ifSuccessful, List<NewEventArgs<T>> ret);       

        #endregion
    }
}

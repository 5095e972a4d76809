/*
 * Hosts a generic list panel: a tree list of items of type T with a toolbar and a right-click menu
 * of commands, a preview driven by the focused row, and handlers that keep the list in step with
 * item events from other modules. The constructor builds the designer controls, wires tree-list
 * and language events, then registers module events and actions; once the panel is fully painted,
 * the tree list loads its data with the panel passed as host. Derived panels add commands through
 * the AddCommand helpers, which record every command in two dictionaries keyed by bar item.
 * UpdateStatus walks those dictionaries to enable or disable items, and SetLanguageForMenuItems
 * walks them to re-translate captions. AfterInit must run before RefreshData, because it creates
 * the CountWorker that each refresh resets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using PELDEBEX.Client.Access.Cache;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Background.EventArgs;
using PELDEBEX.Client.Framework.Background.Types;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.DragDrop;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;
using PELDEBEX.Client.Framework.Main.Shell;
using PELDEBEX.Client.Framework.Main.Shell.EventArgs;
using PELDEBEX.Client.Framework.Main.Shell.Types;
using PELDEBEX.Client.DragDrop;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Icon;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Library.BaseWorker;
using PELDEBEX.Library.ClientLibrary;
using PELDEBEX.Library.CommonLibrary;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;
using log4net;

namespace PELDEBEX.Library.BasePanels
{
    /// <summary>
    /// T must be an IGenericItem, and every row in the list is wrapped as NewEventArgs&lt;T&gt;.
    /// Derived classes supply column names, data rows, removal confirmation and the item type.
    /// </summary>
    public abstract class BaseLogPanel<T> : BaseUserControl, ITreeListHost<NewEventArgs<T>>
        where T : IGenericItem
    {
        #region Fields

        /// <summary>
        /// Static logger used for load and header-drawing failures. Like Logger, it is named after
        /// this base class, not after the derived panel.
        /// </summary>
        private static readonly ILog s_log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Module that receives Parent and Clear preview actions when the focused row changes.
        /// </summary>
        protected readonly string m_previewModule;
        /// <summary>
        /// Module passed to the open, copy and drag workers so they address the matching view.
        /// </summary>
        protected string m_viewModule;
        /// <summary>
        /// Enable callback for each command, called by UpdateStatus with the access right stored
        /// for the same item in m_commandText. Any key here must also be a key there, or
        /// UpdateStatus throws KeyNotFoundException. The AddCommand helpers that fill this
        /// dictionary always fill both.
        /// </summary>
        private readonly Dictionary<BarItem, Action<BarItem, AccessRight>> m_commandStatus = new Dictionary
            <BarItem, Action<BarItem, AccessRight>>();
        /// <summary>
        /// Caption id, hint id and access right per command, read again on language change and
        /// whenever a command's access right is needed.
        /// </summary>
        private readonly Dictionary<BarItem, CommandText> m_commandText = new Dictionary<BarItem, CommandText>();
        /// <summary>
        /// Worker started by the latest RefreshData call. Each call replaces it with a new worker
        /// and subscribes the completion handler to that new one.
        /// </summary>
        private LoadWorker<T> m_refreshWorker;
        private DevExpress.XtraBars.BarButtonItem m_cmdOpen;
        private DevExpress.XtraBars.BarButtonItem m_cmdRemove;
        /// <summary>
        /// Args focused at the last Preview, read by PreviewArgs for its debug message.
        /// </summary>
        private NewEventArgs<T> m_currArgs;
        private log4net.ILog m_logger;
        private IBaseDB<T> m_dbProxy;
        /// <summary>
        /// Image index into the shared control image list, drawn in unsorted column headers and
        /// exposed through IconIndex.
        /// </summary>
        private readonly int m_itemIconIndex;
        /// <summary>
        /// Worker started by InitArgs; unlike the refresh worker, no completion handler is attached
        /// to it.
        /// </summary>
        private LoadWorker<T> m_loadWorker;
        private IContainer components = null;
        private BarManager m_barManager;
        private Bar bar1;
        private BarDockControl barDockControlTop;
        private BarDockControl barDockControlBottom;
        private BarDockControl barDockControlLeft;
        private BarDockControl barDockControlRight;
        private RepositoryItemProgressBar repositoryItemPictureEdit1;
        private ToolTipController toolTipController1;
        /// <summary>
        /// Protected so derived panels can define and customise their own columns on the shared
        /// tree list.
        /// </summary>
        protected ctrlBaseTreeList<NewEventArgs<T>> m_lvwList;
        private PopupMenu popupMenu;

        /// <summary>
        /// Sets column captions. Called from AfterInit and again after every language change.
        /// </summary>
        protected abstract void SetColName();

        #endregion

        #region Constructor

        /// <summary>
        /// InitializeComponent must run first, because every later line uses controls it creates.
        /// iconIndex is kept for drawing column headers, and the two module names route open and
        /// preview actions.
        /// </summary>
        protected BaseLogPanel(IBaseDB<T> database, int iconIndex, string viewModule, string previewModule)
        {
            InitializeComponent();

            m_itemIconIndex = iconIndex;
            m_dbProxy = database;
            m_viewModule = viewModule;
            m_previewModule = previewModule;
            // MethodBase.GetCurrentMethod here is this constructor, so the instance logger is also
            // named after the base class.
            Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            #region Khoi tao

            SuspendLayout();

            // Toolbar and menu items choose icons by ImageIndex, so the bar manager must share the
            // same image list that header drawing uses.
            m_barManager.Images = ControlIconList.ImageList;

            // The designer leaves highlight and key events off. They are switched on only here,
            // after the panel's handlers exist.
            m_lvwList.EnableHighlight = true;
            m_lvwList.EnableKeyEvents = true;
            // Every command later linked into popupMenu also appears on right-click over the list.
            m_barManager.SetPopupContextMenu(m_lvwList, popupMenu);
            m_lvwList.OptionsBehavior.DragNodes = true;

            ResumeLayout(false);
            // Runs over m_commandStatus, which is still empty at this point. It runs again on
            // every selection change and after each load.
            UpdateStatus();

            #endregion Khoi tao

            #region Xu ly Enabled command

            // Data loading is deferred until the panel has fully painted rather than started in
            // the constructor.
            FullyPainted += BaseLogPanel_FullyPainted;
            // Focus changes drive the preview; selection changes drive command enabling.
            m_lvwList.AsyncFocusedNodeChanged += OnFocusItem;
            m_lvwList.AsyncSelectionChanged += OnSelectionChanged;
            m_lvwList.CustomDrawColumnHeader += M_lvwListOnCustomDrawColumnHeader;
            // Enter and Delete keys are routed to OnKeyOpen and OnKeyDelete, which act only when
            // the matching toolbar button is enabled.
            m_lvwList.KeyOpen += OnKeyOpen;
            m_lvwList.KeyDelete += OnKeyDelete;
            m_lvwList.NodesHighlighted += OnHighlightedNodesChanged;
            m_lvwList.DragDrop += OnDragDrop;
            m_lvwList.DragOver += OnDragOver;

            // The language service is a static event source, so Dispose must unsubscribe or the
            // panel stays referenced.
            LanguageService.LanguageChanged += OnLanguageChanged;

            #endregion

            // This virtual call runs before any derived constructor body, so overrides must not
            // depend on fields that body sets.
            RegisterHandlers();
        }

        /// <summary>
        /// Refuses a drop with DragDropEffects.None unless the logged-in user may create items of
        /// this panel's ItemType. Otherwise the drop facade decides the effect.
        /// </summary>
        private void OnDragOver(object sender, DragEventArgs e)
        {
            if (!Shared.PermissionDB.IsAuthorized(new OwnerItem(ItemType, Global.LoginUserId), AccessRight.CreateItem))
            {
                e.Effect = DragDropEffects.None;
                return;
            }
            e.Effect = Facade.GetDropEffect(this, e, null);
        }

        /// <summary>
        /// WinForms raises DragDrop only when the last DragOver effect was not None, so the
        /// permission check in OnDragOver also gates this call.
        /// </summary>
        private void OnDragDrop(object sender, DragEventArgs e)
        {
            Facade.DoDropAction(this, e, null);
        }

        #endregion

        #region Shown Instance

        /// <summary>
        /// Virtual so derived panels can change or extend the first load. The tree list receives
        /// this panel as its host.
        /// </summary>
        protected virtual void BaseLogPanel_FullyPainted(object sender, EventArgs e)
        {
            m_lvwList.LoadData(this);
        }

        #endregion

        #region Register Handler

        /// <summary>
        /// Connect-status changes go to BasePanels_UpdatedConnectStatus, cache updates from the
        /// login module go to OnUpdateCache, and the five standard item actions for T go to the
        /// matching handlers below.
        /// </summary>
        public override void RegisterHandlers()
        {
            PELDEBEX.Client.Framework.Events.AddSupportedEvent(ModuleLog.Log, ModuleLog.LogUpdatedConnectStatus, BasePanels_UpdatedConnectStatus);

            ModuleInfoCollection.DefaultModule.AddSupportedEvent(ModuleLogin.ConnectForm_UpdateCache,
                                                                 OnUpdateCache, false);

            AddSupportedAction<T, StandardKeys>(StandardKeys.Create, OnItemCreated, false);
            AddSupportedAction<T, StandardKeys>(StandardKeys.Update, OnItemUpdated, false);
            AddSupportedAction<T, StandardKeys>(StandardKeys.Remove, OnItemRemoved, false);
            AddSupportedAction<T, StandardKeys>(StandardKeys.RefreshData, OnItemRefreshData, false);
            AddSupportedAction<T, StandardKeys>(StandardKeys.Associate, OnAssociate, false);
        }

        /// <summary>
        /// Module action entry point for RefreshData. It returns null as a result for the caller.
        /// </summary>
        private EventArgs OnItemRefreshData(string key, object sender, EventArgs e)
        {
            RefreshData();
            return null;
        }

        #endregion

        #region Methods

        #region Right Click Menu (Command base)

        /// <summary>
        /// Marks the list as loading only while the refresh worker is created and started; the
        /// finally clears the flag even when starting throws. The load result arrives later through
        /// LoadWorker_WorkerCompleted.
        /// </summary>
        protected virtual void RefreshData()
        {
            m_lvwList.IfLoading = true;
            try
            {
                try
                {
                    m_refreshWorker = GetLoadWorker();
                    m_refreshWorker.WorkerCompleted += LoadWorker_WorkerCompleted;
                    // The first flag is false here and true in InitArgs; the other arguments match
                    // that call.
                    m_refreshWorker.Run(false, true, false, Global.FrmMain);

                    // CountWorker is null until AfterInit has run. A refresh before then throws at
                    // this line, and the catch below reports it as a load failure.
                    CountWorker.ResetCount();
                }
                catch (Exception ex)
                {
                    // ItemName defaults to an empty string, so the log text only names the item
                    // when a derived panel overrides it.
                    s_log.Error(string.Format(@"Loi load {0}", ItemName.ToLower()), ex);
                    PELDEBEXMessageBox.Show(
                        LanguageService.GetString(LanguageConstant.MSG_CANNOT_LOAD_ENTITY,
                                                  Entity.GetEntityName(ItemType.ToString(), true, true).ToLower()),
                                                  LanguageService.GetString(LanguageConstant.CAPTION_ERROR),
                                                  MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            finally
            {
                m_lvwList.IfLoading = false;
            }
        }

        /// <summary>
        /// A failed load does nothing further. A successful one queues FinishLoadData on the
        /// control's thread through BeginInvoke, so the list is never touched directly from this
        /// callback.
        /// </summary>
        private void LoadWorker_WorkerCompleted(object sender, bool success, IList<NewEventArgs<T>> ret)
        {
            if (!success)
                return;
            BeginInvoke(new MethodInvoker(FinishLoadData));
        }

        #region update connect status form

        /// <summary>
        /// After a connection status change, the preview is requested again and commands are
        /// re-enabled. OnSelectionChanged ignores its arguments, so null is passed.
        /// </summary>
        private EventArgs BasePanels_UpdatedConnectStatus(string key, object sender, EventArgs e)
        {
            Preview();
            OnSelectionChanged(this, null);
            return null;
        }

        #endregion

        #region Preview

        /// <summary>
        /// m_currArgs must be set before PreviewArgs, because PreviewArgs logs its BinaryFilePath.
        /// </summary>
        protected virtual void Preview()
        {
            var args = m_lvwList.FocusedArgs;
            m_currArgs = args;
            PreviewArgs(args);
        }

        #endregion

        #region Action update cache

        /// <summary>
        /// The cast throws InvalidCastException if the event args are not
        /// ConnectionStatusEventArgs. The progress form is optional. The refresh is queued with
        /// BeginInvoke, so this handler returns before the reload starts.
        /// </summary>
        private EventArgs OnUpdateCache(string key, object sender, EventArgs e)
        {
            var update = (ConnectionStatusEventArgs) e;

            Logger.DebugFormat(@"{0} refresh data", ItemName.ToLower());
            if (update.FrmProgress != null)
            {
                update.FrmProgress.step(LanguageService.GetString(LanguageConstant.STEP_LOAD_DATA,
                                                                ItemName.ToLower()));
            }
            BeginInvoke(new MethodInvoker(DoRefreshData));
            return null;
        }

        #endregion

        /// <summary>
        /// A focused item is sent to the preview module as Parent; no focus sends Clear with null
        /// args, so the preview empties.
        /// </summary>
        private void PreviewArgs(NewEventArgs<T> args)
        {
            if (args != null)
            {
                Logger.DebugFormat(@"Re-request binary {0}", m_currArgs.BinaryFilePath);
                Actions.PerformAction<T, StandardKeys>(m_previewModule, StandardKeys.Parent, this, args);
            }
            else
            {
                Logger.Debug(@"Show canvas preview");
                Actions.PerformAction<T, StandardKeys>(m_previewModule, StandardKeys.Clear, this, null);
            }
        }

        #region Copy

        /// <summary>
        /// Virtual factory so derived panels can supply their own copy worker. It uses the current
        /// database proxy and view module.
        /// </summary>
        protected virtual CopyWorker<T> GetCopyWorker()
        {
            return new CopyWorker<T>(m_lvwList, m_dbProxy, ItemType, null, m_viewModule);
        }

        /// <summary>
        /// Puts the current selection on the clipboard as a DragItem&lt;T&gt;, stored under that
        /// exact closed generic type. A reader must ask for the same type to get it back. Passing
        /// true to SetDataObject keeps the data on the clipboard after the application exits.
        /// </summary>
        protected virtual void Copy()
        {
            var items = m_lvwList.SelectionArgs.ToArray();
            //Luu vao o dem de dung

            var data = new DataObject();
            var dragItem = new DragItem<T>(m_viewModule, items);

            data.SetData(typeof(DragItem<T>), dragItem);
            //Luu vao clipboard

            Clipboard.SetDataObject(data, true);
        }

        #endregion

        #region Open

        /// <summary>
        /// Opens every selected item through a worker bound to the view module. A failure is logged
        /// and its message shown in a message box.
        /// </summary>
        protected void Open()
        {
            IList<NewEventArgs<T>> items = m_lvwList.SelectionArgs;
            try
            {
                var openWorker = new OpenWorker<T>(m_viewModule);
                openWorker.Run(items, true, true, Global.FrmMain);
            }
            catch (Exception ex)
            {
                Logger.Error(@"Loi trong qua trinh xoa", ex);
                string strCaptionError = LanguageService.GetString(LanguageConstant.LOGIN_CAPTION_ERROR);
                PELDEBEXMessageBox.Show(this, ex.Message, strCaptionError, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        #endregion

        #region Remove

        /// <summary>
        /// OnRemove runs first and returning false cancels the removal. Otherwise the selection is
        /// handed to a RemoveWorker that works on the list.
        /// </summary>
        protected void Remove()
        {
            if (!OnRemove())
            {
                return;
            }
            try
            {
                IList<NewEventArgs<T>> args = m_lvwList.SelectionArgs;
                var worker = new RemoveWorker<T>(m_lvwList, ItemType);
                worker.Run(args);
            }
            catch (Exception ex)
            {
                Logger.Error(@"Loi trong qua trinh xoa", ex);
                string strCaptionError = LanguageService.GetString(LanguageConstant.LOGIN_CAPTION_ERROR);
                PELDEBEXMessageBox.Show(this, ex.Message, strCaptionError, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Decides whether removal goes ahead; false leaves the selection untouched.
        /// </summary>
        protected abstract bool OnRemove();

        #endregion

        /// <summary>
        /// Called when rows are highlighted. Errors are shown to the user rather than thrown back
        /// into the tree list's event.
        /// </summary>
        private void MarkReadItems(IList<NewEventArgs<T>> args)
        {
            try
            {
                var worker = new MarkReadWorker<T>(m_lvwList, ItemType);
                worker.Run(args);
            }
            catch (Exception ex)
            {
                Logger.Error(@"Loi trong qua trinh danh dau da doc", ex);
                string strCaptionError = LanguageService.GetString(LanguageConstant.CAPTION_ERROR);
                PELDEBEXMessageBox.Show(this, ex.Message, strCaptionError, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        #region Language changed

        /// <summary>
        /// The language event may be raised off the UI thread, so the update is marshalled with
        /// BeginInvoke when InvokeRequired is true.
        /// </summary>
        private void OnLanguageChanged(object sender, string e)
        {
            if (InvokeRequired)
                BeginInvoke(new Action(SetLanguageForMenuItems));
            else
                SetLanguageForMenuItems();
        }

        /// <summary>
        /// Re-translates only the commands stored in m_commandText; combo boxes from
        /// AddCommandCheckedComboBox and AddCommandComboBox are not covered. Column captions follow
        /// through SetColName.
        /// </summary>
        private void SetLanguageForMenuItems()
        {
            foreach (BarItem control in m_commandText.Keys)
            {
                var command = m_commandText[control];
                control.Caption = LanguageService.GetString(command.CaptionId);
                control.Hint = LanguageService.GetString(command.HintId);
            }
            SetColName();
        }

        #endregion

        #endregion Right Click Menu (Command base)

        #endregion

        #region Get/ Set property

        protected ILog Logger
        {
            get { return m_logger; }
            private set { m_logger = value; }
        }
        /// <summary>
        /// Created in AfterInit and reset after each refresh; null before AfterInit.
        /// </summary>
        private CountWorker<NewEventArgs<T>> CountWorker { get; set; }

        protected IClientImpl Server
        {
            get { return ServerProvider.Server; }
        }

        /// <summary>
        /// Replacing the proxy affects only workers built afterwards by GetLoadWorker and
        /// GetCopyWorker.
        /// </summary>
        protected IBaseDB<T> Database
        {
            get { return m_dbProxy; }
            set { m_dbProxy = value; }
        }

        /// <summary>
        /// Defaults to Unknown. Derived panels override it, because permission checks, every worker
        /// and the error messages all use it.
        /// </summary>
        protected virtual ItemType ItemType
        {
            get { return ItemType.Unknown; }
        }

        protected virtual string ItemName
        {
            get { return string.Empty; }
        }

        protected virtual string ItemNamePlural
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Read from the list on each access, so it always reflects the current selection.
        /// </summary>
        protected IList<NewEventArgs<T>> Selection
        {
            get { return m_lvwList.SelectionArgs; }
        }

        public int IconIndex
        {
            get { return m_itemIconIndex; }
        }

        public ctrlBaseTreeList<NewEventArgs<T>> TreeList
        {
            get { return m_lvwList; }
        }

        #endregion

        #region Voi truong hop hien thi date

        #region Init

        /// <summary>
        /// Starts the first load with the leading flag set to true. On failure the error is logged
        /// using MSG_LOAD_TREE_FAIL as a format string over the item type, then a message box is
        /// shown.
        /// </summary>
        public virtual void InitArgs()
        {
            try
            {
                m_loadWorker = GetLoadWorker();
                m_loadWorker.Run(true, true, false, Global.FrmMain);
            }
            catch (Exception ex)
            {
                s_log.Error(string.Format(LanguageConstant.MSG_LOAD_TREE_FAIL, ItemType.ToString().ToLower()), ex);
                PELDEBEXMessageBox.Show(
                    LanguageService.GetString(LanguageConstant.MSG_CANNOT_LOAD_ENTITY,
                                              Entity.GetEntityName(ItemType.ToString(), true, true).ToLower()),
                                              LanguageService.GetString(LanguageConstant.CAPTION_ERROR),
                                              MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Must run before any RefreshData, since it creates the CountWorker. Column names are set
        /// first, then the counter is created and reset, then focus moves to the top row and the
        /// filter is reapplied.
        /// </summary>
        public void AfterInit()
        {
            try
            {
                SetColName();
                CountWorker = new CountWorker<NewEventArgs<T>>(ItemType, m_lvwList);
                CountWorker.ResetCount();

                m_lvwList.MoveFocusToTop();
                m_lvwList.RefreshFilter();
            }
            catch (Exception ex)
            {
                s_log.Error(string.Format(LanguageConstant.MSG_LOAD_TREE_FAIL, ItemType.ToString().ToLower()), ex);
                PELDEBEXMessageBox.Show(
                    LanguageService.GetString(LanguageConstant.MSG_CANNOT_LOAD_ENTITY,
                                              Entity.GetEntityName(ItemType.ToString(), true, true).ToLower()),
                                              LanguageService.GetString(LanguageConstant.CAPTION_ERROR),
                                              MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }


        #endregion

        #region Toolbar button

        /// <summary>
        /// Builds a check-style toolbar button that starts pressed when isDown is true. The caption
        /// is set only for a non-empty captionId, while the hint is always looked up. The button is
        /// linked into the toolbar and the popup menu, and it is recorded in both command
        /// dictionaries so UpdateStatus and language changes reach it. With the default Noaccess,
        /// the CanExecuteIf helpers check only the selection count.
        /// </summary>
        protected BarButtonItem AddCommandCheckButton(string captionId, string hintId, int iconIndex, bool showCaption, bool beginGroup, Action onExecute, Action<BarItem, AccessRight> canExecute, bool isDown, AccessRight accessRight = AccessRight.Noaccess)
        {
            BarButtonItem button = new BarButtonItem();
            if (!string.IsNullOrEmpty(captionId))
                button.Caption = LanguageService.GetString(captionId);
            button.Hint = LanguageService.GetString(hintId);
            button.ImageIndex = iconIndex;
            button.ButtonStyle = BarButtonStyle.Check;
            button.Down = isDown;
            // Enabled is checked again at click time, and the previous cursor is restored even if
            // onExecute throws.
            button.ItemClick += delegate
            {
                Cursor current = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    if (button.Enabled)
                        onExecute();
                }
                finally
                {
                    Cursor.Current = current;
                }
            };
            m_barManager.Items.Add(button);
            // showCaption picks caption with glyph; otherwise the standard style is used.
            // beginGroup draws a separator before the button.
            var link = new LinkPersistInfo(BarLinkUserDefines.PaintStyle, button, showCaption ? BarItemPaintStyle.CaptionGlyph : BarItemPaintStyle.Standard) {BeginGroup = beginGroup};
            bar1.LinksPersistInfo.Add(link);

            popupMenu.ItemLinks.Add(button);
            m_commandText.Add(button, new CommandText { CaptionId = captionId, HintId = hintId, AccessRight = accessRight });
            m_commandStatus.Add(button, canExecute);
            return button;
        }

        /// <summary>
        /// Same as AddCommandCheckButton but for a normal push button with no pressed state.
        /// </summary>
        protected BarButtonItem AddCommandButton(string captionId, string hintId, int iconIndex, bool showCaption, bool beginGroup, Action onExecute, Action<BarItem, AccessRight> canExecute, AccessRight accessRight = AccessRight.Noaccess)
        {
            BarButtonItem button = new BarButtonItem();
            if (!string.IsNullOrEmpty(captionId))
                button.Caption = LanguageService.GetString(captionId);
            button.Hint = LanguageService.GetString(hintId);
            button.ImageIndex = iconIndex;
            button.ItemClick += delegate(object sender, ItemClickEventArgs e)
            {
                Cursor current = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    if (button.Enabled)
                        onExecute();
                }
                finally
                {
                    Cursor.Current = current;
                }
            };
            m_barManager.Items.Add(button);
            var link = new LinkPersistInfo(BarLinkUserDefines.PaintStyle, button, showCaption ? BarItemPaintStyle.CaptionGlyph : BarItemPaintStyle.Standard);
            link.BeginGroup = beginGroup;
            bar1.LinksPersistInfo.Add(link);
            
            popupMenu.ItemLinks.Add(button);
            m_commandText.Add(button, new CommandText { CaptionId = captionId, HintId = hintId, AccessRight = accessRight });
            m_commandStatus.Add(button, canExecute);
            return button;
        }


        /// <summary>
        /// Builds a checked combo box whose items get bit-flag values: the first item gets 1, the
        /// second 2, the third 4, and so on. A checked set such as the first and third item can
        /// therefore combine to 5. With more than 31 items, the 32nd gets int.MinValue and any
        /// later item gets 0.
        /// </summary>
        protected BarEditItem AddCommandCheckedComboBoxList(string[] items, string captionId, string hintId, int iconIndex, bool showCaption, bool beginGroup, string editValue, Action onExecute, Action<BarItem, AccessRight> canExecute, AccessRight accessRight = AccessRight.Noaccess)
        {
            BarEditItem button = new BarEditItem();

            var repo = new RepositoryItemCheckedComboBoxEdit();
            int val = 1;
            foreach (string item in items)
            {
                repo.Items.Add(new CheckedListBoxItem(val, item));
                val <<= 1;
            }
            repo.SelectAllItemVisible = false;
            button.Edit = repo;
            button.Caption = LanguageService.GetString(captionId);
            button.Hint = LanguageService.GetString(hintId);
            button.ImageIndex = iconIndex;
            button.PaintStyle = showCaption ? BarItemPaintStyle.Caption : BarItemPaintStyle.Standard;
            // The initial value is set before the change handler is attached, so it does not run
            // onExecute.
            button.EditValue = editValue;
            button.Width = 150;
            button.EditValueChanged += delegate
            {
                Cursor current = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    if (button.Enabled)
                        onExecute();
                }
                finally
                {
                    Cursor.Current = current;
                }
            };
            m_barManager.Items.Add(button);
            // The toolbar link always uses the caption style, whatever showCaption set on the
            // item.
            var link = new LinkPersistInfo(BarLinkUserDefines.PaintStyle, button, BarItemPaintStyle.Caption) {BeginGroup = beginGroup};
            bar1.LinksPersistInfo.Add(link);

            popupMenu.ItemLinks.Add(button);
            m_commandText.Add(button, new CommandText { CaptionId = captionId, HintId = hintId, AccessRight = accessRight });
            m_commandStatus.Add(button, canExecute);
            return button;
        }
        /// <summary>
        /// Builds a toolbar submenu of check items. Clicking the parent runs command.OnExecute with
        /// the parent's stored access right. Neither the parent nor its sub items are added to the
        /// popup menu, but all of them go into both command dictionaries, and all share the one
        /// accessRight argument.
        /// </summary>
        protected BarSubItem AddCommandCheckItemList(CommandInfo command, IList<CommandInfo> subCommands, bool multiSelect = false,AccessRight accessRight = AccessRight.Noaccess )
        {
            var button = new BarSubItem();
            button.Caption = LanguageService.GetString(command.CaptionId);
            button.Hint = LanguageService.GetString(command.HintId);
            button.ImageIndex = command.IconIndex;
            button.PaintStyle = command.ShowCaption ? BarItemPaintStyle.Caption : BarItemPaintStyle.CaptionGlyph;
            button.ItemClick += (sender, e) =>
            {
                Cursor current = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    if (button.Enabled)
                        command.OnExecute(button, m_commandText[button].AccessRight);
                }
                finally
                {
                    Cursor.Current = current;
                }
            };
            m_barManager.Items.Add(button);
            bar1.LinksPersistInfo.Add(new LinkPersistInfo(BarLinkUserDefines.PaintStyle, button,
                                                          BarItemPaintStyle.CaptionGlyph));
            m_commandText.Add(button, new CommandText { CaptionId = command.CaptionId, HintId = command.HintId, AccessRight = accessRight });

            m_commandStatus.Add(button, command.CanExecute);
            var subButtons = new Dictionary<CommandInfo, BarCheckItem>();
            foreach (var subCommand in subCommands)
            {
                var subButton = new BarCheckItem();
                // Only a boxed bool in EditValue sets the initial check state; any other value
                // leaves the item unchecked.
                if (subCommand.EditValue != null && subCommand.EditValue.GetType() == typeof(bool))
                    subButton.Checked = (bool)subCommand.EditValue;
                subButton.Caption = LanguageService.GetString(subCommand.CaptionId);
                subButton.Hint = LanguageService.GetString(subCommand.HintId);
                subButton.ImageIndex = subCommand.IconIndex;
                subButton.PaintStyle = subCommand.ShowCaption ? BarItemPaintStyle.Caption : BarItemPaintStyle.CaptionGlyph;
                subButton.Tag = subCommand;
                // Keyed by CommandInfo, so passing the same CommandInfo instance twice makes Add
                // throw.
                subButtons.Add(subCommand, subButton);
                m_barManager.Items.Add(subButton);
                
                button.LinksPersistInfo.Add(new LinkPersistInfo(BarLinkUserDefines.PaintStyle, subButton,
                                                                BarItemPaintStyle.CaptionGlyph));
                
                m_commandText.Add(subButton, new CommandText { CaptionId = subCommand.CaptionId, HintId = subCommand.HintId, AccessRight = accessRight });
                m_commandStatus.Add(subButton, subCommand.CanExecute);
            }

            // Handlers are attached only after every sub item exists, so each handler can reach
            // the whole set when clearing the others.
            foreach (var subCommand in subButtons.Keys)
            {
                var subButton = subButtons[subCommand];
                subButton.ItemClick += (sender, e) =>
                {
                    var clickedItem = (BarCheckItem)e.Item;
                    var clickedCommand = (CommandInfo)clickedItem.Tag;
                    // In single-select mode, an item found unchecked here is checked again and the
                    // command is not run, so one item stays checked. Otherwise every other item is
                    // cleared before the command runs. In multi-select mode, items are left as the
                    // click set them.
                    if (!multiSelect)
                    {
                        if (!clickedItem.Checked)
                        {
                            clickedItem.Checked = true;
                            return;
                        }
                        foreach (var control in subButtons.Values.Where(control => control != clickedItem))
                        {
                            control.Checked = false;
                        }
                    }
                    
                    Cursor current = Cursor.Current;
                    Cursor.Current = Cursors.WaitCursor;
                    try
                    {
                        if (clickedItem.Enabled)
                            clickedCommand.OnExecute(clickedItem, m_commandText[clickedItem].AccessRight);
                    }
                    finally
                    {
                        Cursor.Current = current;
                    }
                };
            }
            return button;
        }
        /// <summary>
        /// Returns a checked combo box with a Select All entry and no change handler; the caller
        /// attaches one. It is not recorded in the command dictionaries, so UpdateStatus never
        /// enables or disables it and language changes do not re-translate it.
        /// </summary>
        protected BarEditItem AddCommandCheckedComboBox(string captionId, string hintId, int iconIndex, bool showCaption,
                                               bool beginGroup)
        {
            var button = new BarEditItem();
            var repo = new RepositoryItemCheckedComboBoxEdit();
            repo.SelectAllItemVisible = true;

            button.Edit = repo;
            button.Caption = LanguageService.GetString(captionId);
            button.Hint = LanguageService.GetString(hintId);
            button.ImageIndex = iconIndex;
            button.PaintStyle = showCaption ? BarItemPaintStyle.Caption : BarItemPaintStyle.Standard;
            button.Width = 150;
            m_barManager.Items.Add(button);
            var link = new LinkPersistInfo(BarLinkUserDefines.PaintStyle, button, BarItemPaintStyle.Caption);
            link.BeginGroup = beginGroup;
            bar1.LinksPersistInfo.Add(link);

            popupMenu.ItemLinks.Add(button);
            return button;
        }

        /// <summary>
        /// Like AddCommandCheckedComboBox but with a plain combo box. The caller fills its items
        /// and handles changes.
        /// </summary>
        protected BarEditItem AddCommandComboBox(string captionId, string hintId, int iconIndex, bool showCaption, bool beginGroup)
        {
            var button = new BarEditItem();
            var repo = new RepositoryItemComboBox();

            button.Edit = repo;
            button.Caption = LanguageService.GetString(captionId);
            button.Hint = LanguageService.GetString(hintId);
            button.ImageIndex = iconIndex;
            button.PaintStyle = showCaption ? BarItemPaintStyle.Caption : BarItemPaintStyle.Standard;
            button.Width = 150;
            m_barManager.Items.Add(button);
            var link = new LinkPersistInfo(BarLinkUserDefines.PaintStyle, button, BarItemPaintStyle.Caption);
            link.BeginGroup = beginGroup;
            bar1.LinksPersistInfo.Add(link);

            popupMenu.ItemLinks.Add(button);
            return button;
        }

        #endregion


        /// <summary>
        /// The button whose Enabled state gates the Enter key; while it is null, Enter opens
        /// nothing.
        /// </summary>
        protected BarButtonItem OpenButton
        {
            get { return m_cmdOpen; }
            set { m_cmdOpen = value; }
        }

        /// <summary>
        /// The button whose Enabled state gates the Delete key; while it is null, Delete removes
        /// nothing.
        /// </summary>
        protected BarButtonItem m_cmdDelete
        {
            get { return m_cmdRemove; }
            set { m_cmdRemove = value; }
        }

        #endregion

        #region Events

        private void OnFocusItem(object sender, FocusedNodeChangedEventArgs e)
        {
            Preview();
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            UpdateStatus();
        }

        /// <summary>
        /// The node list from the event is ignored; Open works on the current selection.
        /// </summary>
        void OnKeyOpen(object sender, IList<NewEventArgs<T>> objects, KeyEventArgs e)
        {
            Cursor current = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                if (OpenButton != null && OpenButton.Enabled)
                    Open();
            }
            finally
            {
                Cursor.Current = current;
            }
        }

        void OnKeyDelete(object sender, IList<NewEventArgs<T>> objects, KeyEventArgs e)
        {
            Cursor current = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                if (m_cmdDelete != null && m_cmdDelete.Enabled)
                    Remove();
            }
            finally
            {
                Cursor.Current = current;
            }
        }

        /// <summary>
        /// Copies the highlighted items into a fresh list before marking them read.
        /// </summary>
        void OnHighlightedNodesChanged(object sender, IList<NewEventArgs<T>> objects, KeyEventArgs e)
        {
            var list = new List<NewEventArgs<T>>();
            for (int i = 0; i < objects.Count; i++)
            {
                list.Add(objects[i]);
            }
            MarkReadItems(list);
        }

        /// <summary>
        /// Replaces the header painting only for columns that are not sorted and for which DrawIcon
        /// returns true. The default header is painted first and the item icon is overlaid at the
        /// caption's top-left corner. Handled then stops default painting. Sorted headers keep
        /// their normal look, sort glyph included. Any exception, such as an icon index outside the
        /// image list, is only logged.
        /// </summary>
        private void M_lvwListOnCustomDrawColumnHeader(object sender, CustomDrawColumnHeaderEventArgs customDrawColumnHeaderEventArgs)
        {
            try
            {
                if (customDrawColumnHeaderEventArgs.Column == null) return;
                if (customDrawColumnHeaderEventArgs.Column.SortOrder != SortOrder.None) return;
                if (!DrawIcon(customDrawColumnHeaderEventArgs.Column)) return;
                customDrawColumnHeaderEventArgs.Painter.DrawObject(customDrawColumnHeaderEventArgs.ObjectArgs);
                customDrawColumnHeaderEventArgs.Graphics.DrawImageUnscaled(ControlIconList.ImageList.Images[m_itemIconIndex], customDrawColumnHeaderEventArgs.CaptionRect.Location);
                customDrawColumnHeaderEventArgs.Handled = true;
            }
            catch (Exception ex)
            {
                s_log.Error(ex);
            }
        }

        /// <summary>
        /// Override to exclude columns from the icon overlay; by default every unsorted header gets
        /// it.
        /// </summary>
        protected virtual bool DrawIcon(TreeListColumn treeListColumn)
        {
            return true;
        }
        #endregion

        #region Abtract methods

        /// <summary>
        /// Fills one DataRow for an item; the table shape comes from GetDataTable.
        /// </summary>
        public abstract bool GetDataRow(NewEventArgs<T> log, DataRow row);

        public abstract DataTable GetDataTable();

        public abstract void CustomizeColumns();

        #endregion

        #region GetData, LoadWorker

        /// <summary>
        /// By default only items whose IsKnown is true are shown.
        /// </summary>
        public virtual bool IsArgsVisible(NewEventArgs<T> args)
        {
            return args.IsKnown;
        }

        /// <summary>
        /// Filtering is off unless a derived panel enables it.
        /// </summary>
        public virtual bool IsFilteringAllowed()
        {
            return false;
        }

        /// <summary>
        /// Shared by InitArgs and RefreshData; it passes this panel as host together with the
        /// current proxy and item type.
        /// </summary>
        protected virtual LoadWorker<T> GetLoadWorker()
        {
            return new LoadWorker<T>(this, m_dbProxy, ItemType);
        }

        /// <summary>
        /// No query parameter by default.
        /// </summary>
        protected virtual QueryParam GetLoadParam()
        {
            return null;
        }


        #endregion

        #region GridView Custom column

        /// <summary>
        /// Turns a column into a fixed 20-pixel read-only image column with the untranslated
        /// caption "Image". It cannot be focused, sized or sorted, and it is hidden from the
        /// customization form.
        /// </summary>
        protected virtual void CustomizeImageColumn(string columnName)
        {
            var pictureEdit = new RepositoryItemPictureEdit
            {
                BorderStyle = BorderStyles.NoBorder,
                SizeMode = PictureSizeMode.Clip,
                Name = @"riPictureEdit" + columnName
            };

            m_lvwList.Columns[columnName].ColumnEdit = pictureEdit;
            m_lvwList.Columns[columnName].Caption = @"Image";
            m_lvwList.Columns[columnName].Width = 20;
            m_lvwList.Columns[columnName].OptionsColumn.AllowEdit = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowFocus = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowMove = true;
            m_lvwList.Columns[columnName].OptionsColumn.AllowMoveToCustomizationForm = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowSize = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowSort = false;
            m_lvwList.Columns[columnName].OptionsColumn.FixedWidth = true;
            m_lvwList.Columns[columnName].OptionsColumn.ReadOnly = true;
            m_lvwList.Columns[columnName].OptionsColumn.ShowInCustomizationForm = false;
        }

        /// <summary>
        /// Dates show as day/month/year with a 24-hour clock and seconds, in that fixed order
        /// whatever the current language.
        /// </summary>
        protected void CustomizeDateColumn(string columnName, string captionLanguageId)
        {
            m_lvwList.Columns[columnName].Caption = LanguageService.GetString(captionLanguageId);
            m_lvwList.Columns[columnName].Format.FormatType = FormatType.DateTime;
            m_lvwList.Columns[columnName].Format.FormatString = @"dd/MM/yyyy HH:mm:ss";
        }

        /// <summary>
        /// A fixed 60-pixel read-only progress column shown as a percentage; it cannot be sized or
        /// sorted.
        /// </summary>
        protected void CustomizeProgressColumn(string columnName, string caption)
        {
            var progressEdit = new RepositoryItemProgressBar
            {
                BorderStyle = BorderStyles.NoBorder,
                Name = @"riProgressEdit" + columnName,
                PercentView = true,
                ProgressKind = ProgressKind.Horizontal,
                ProgressViewStyle = ProgressViewStyle.Solid,
                ShowTitle = true
            };
            m_lvwList.Columns[columnName].Caption = caption;
            m_lvwList.Columns[columnName].ColumnEdit = progressEdit;
            m_lvwList.Columns[columnName].Width = 60;
            m_lvwList.Columns[columnName].OptionsColumn.AllowEdit = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowFocus = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowMove = true;
            m_lvwList.Columns[columnName].OptionsColumn.AllowMoveToCustomizationForm = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowSize = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowSort = false;
            m_lvwList.Columns[columnName].OptionsColumn.FixedWidth = true;
            m_lvwList.Columns[columnName].OptionsColumn.ReadOnly = true;
            m_lvwList.Columns[columnName].OptionsColumn.ShowInCustomizationForm = false;
        }

        /// <summary>
        /// An image combo column mapping cell values to icons through the given items and image
        /// list. Unlike the image and progress columns, it can be sorted.
        /// </summary>
        protected void CustomizeImageListColumn(string columnName, ImageList images, IEnumerable<ImageComboBoxItem> items, string caption)
        {
            var glCombo = new RepositoryItemImageComboBox
            {
                BorderStyle = BorderStyles.NoBorder,
                Name = @"riPictureEdit" + columnName
            };
            glCombo.Items.AddRange(items.ToArray());
            glCombo.SmallImages = images;
            m_lvwList.Columns[columnName].ColumnEdit = glCombo;
            m_lvwList.Columns[columnName].Caption = caption;
            m_lvwList.Columns[columnName].OptionsColumn.AllowEdit = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowFocus = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowMove = true;
            m_lvwList.Columns[columnName].OptionsColumn.AllowMoveToCustomizationForm = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowSize = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowSort = true;
            m_lvwList.Columns[columnName].OptionsColumn.FixedWidth = true;
            m_lvwList.Columns[columnName].OptionsColumn.ReadOnly = true;
            m_lvwList.Columns[columnName].OptionsColumn.ShowInCustomizationForm = false;
        }

        /// <summary>
        /// A read-only combo column built from the given items; it can be sorted and sizing is
        /// allowed.
        /// </summary>
        protected void CustomizeComboListColumn(string columnName, IEnumerable<ComboBoxItem> items, string caption)
        {
            var glCombo = new RepositoryItemComboBox
            {
                BorderStyle = BorderStyles.NoBorder,
                Name = @"riPictureEdit" + columnName
            };
           
            glCombo.Items.AddRange(items.ToArray());
           
            m_lvwList.Columns[columnName].ColumnEdit = glCombo;
            m_lvwList.Columns[columnName].Caption = caption;
           
            m_lvwList.Columns[columnName].OptionsColumn.AllowEdit = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowFocus = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowMove = true;
            m_lvwList.Columns[columnName].OptionsColumn.AllowMoveToCustomizationForm = false;
            m_lvwList.Columns[columnName].OptionsColumn.AllowSize = true;
            m_lvwList.Columns[columnName].OptionsColumn.AllowSort = true;
            m_lvwList.Columns[columnName].OptionsColumn.FixedWidth = true;
            m_lvwList.Columns[columnName].OptionsColumn.ReadOnly = true;
            m_lvwList.Columns[columnName].OptionsColumn.ShowInCustomizationForm = false;
        }

        #endregion

        #region Method

        /// <summary>
        /// Only departments, users, customers and customer contacts are linked; any other entity
        /// type returns without action. The entity item is looked up before the type check. The
        /// shell first shows the matching navigation bar, then the entity business module selects
        /// the item. Errors are logged with CAPTION_ERROR as the message.
        /// </summary>
        protected void LinkClient(EntityBase entity)
        {
            try
            {
                IEntityItem item = Shared.CommonDB.GetEntityItem(entity);
                NavBarItemType navBarType;
                if (entity.EntityType == EntityType.Department)
                {
                    navBarType = NavBarItemType.Department;
                }
                else if (entity.EntityType == EntityType.User)
                {
                    navBarType = NavBarItemType.User;
                }
                else if (entity.EntityType == EntityType.Customer)
                {
                    navBarType = NavBarItemType.Customer;
                }
                else if (entity.EntityType == EntityType.CustomerContact)
                {
                    navBarType = NavBarItemType.Contact;
                }
                else
                {
                    return;
                }

                var select = new SelectItemsArgs(entity.EntityType, new IEntityItem[] { item });
                Actions.PerformAction(ModuleConstant.Shell, ActionConstant.ShowNavBarItem, Global.FrmMain, new ShowNavBarItemArgs(navBarType));
                ModuleInfoCollection.InstanceOf()[ModuleConstant.ENTITY_BUSINESS].PrimaryModule.PerformAction(StandardKeys.Select, this,select);
            }
            catch (Exception ex)
            {
                s_log.Error(LanguageConstant.CAPTION_ERROR, ex);
            }
        }

        #region Associate

        /// <summary>
        /// The cast throws if the args are not AssociateEventArgs&lt;T&gt;. The worker is given the
        /// relation and item databases from the server, and a failure shows the merge-failure
        /// message.
        /// </summary>
        private EventArgs OnAssociate(string key, object sender, EventArgs e)
        {
            var args = (AssociateEventArgs<T>)e;
            try
            {
                var worker = new AssociateWorker<T>(m_lvwList, Server.ItemRelationDB, Server.ItemNewDB, ItemType);
                worker.Run(args, true, true, Global.FrmMain);
            }
            catch (Exception ex)
            {
                Logger.Error(@"Loi trong qua trinh merge", ex);
                PELDEBEXMessageBox.Show(
                                LanguageService.GetString(LanguageConstant.MSG_MERGE_FAIL, Entity.GetEntityName(ItemType.ToString(), true, true).ToLower()),
                                LanguageService.GetString(LanguageConstant.CAPTION_ERROR),
                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            return null;
        }

        #endregion

        #region Item event

        /// <summary>
        /// Ignores items created by other users. For the logged-in user's item, the row is added
        /// first, then an Add request is sent to the main module under a key built from T's type
        /// name plus ActionConstant.Request.
        /// </summary>
        protected virtual EventArgs OnItemCreated(string key, object sender, EventArgs e)
        {
            var args = (NewEventArgs<T>) e;
            if (args.UserId != Global.LoginUserId)
                return null;
            m_lvwList.AddArgs(args);
            var list = new List<RequestInfo> {new RequestInfo(m_lvwList, RequestType.Add, ItemType, args.Item.ItemId, null, args)};
            Actions.PerformAction(ModuleConstant.Main, ActionConstant.Request, typeof (T).Name + ActionConstant.Request, new RequestEventArgs(list));
            return null;
        }

        /// <summary>
        /// Virtual entry so derived panels can wrap or replace the update while still reusing
        /// ItemUpdated.
        /// </summary>
        protected virtual EventArgs OnItemUpdated(string key, object sender, EventArgs e)
        {
            return ItemUpdated(key, sender, e);
        }

        /// <summary>
        /// Items not in the list are ignored. If the old args point to a valid cached file, the
        /// file is deleted and the path cleared; otherwise an Add request is sent for the old args.
        /// The row is then updated, and if it holds focus the commands and preview are refreshed.
        /// An Update request is sent in every case that reaches the end.
        /// </summary>
        protected EventArgs ItemUpdated(string key, object sender, EventArgs e)
        {
            var args = (NewEventArgs<T>) e;
            NewEventArgs<T> oldArgs = m_lvwList.FindArgs(args.UID);
            if (oldArgs == null)
                return null;

            if (Disk.IsValidFile(oldArgs.BinaryFilePath))
            {
                File.Delete(oldArgs.BinaryFilePath);
                oldArgs.BinaryFilePath = null;
            }
            else
            {
                var list = new List<RequestInfo> { new RequestInfo(m_lvwList, RequestType.Add, ItemType, oldArgs.Item.ItemId, null, oldArgs) };
                Actions.PerformAction(ModuleConstant.Main, ActionConstant.Request, typeof(T).Name + ActionConstant.Request, new RequestEventArgs(list));
            }

            m_lvwList.UpdateArgs(args, false, true);
            if ((m_lvwList.FocusedArgs != null) && (m_lvwList.FocusedArgs.UID == oldArgs.UID))
            {
                UpdateStatus();
                Preview();
            }
            {
                var list = new List<RequestInfo> { new RequestInfo(m_lvwList, RequestType.Update, ItemType, oldArgs.Item.ItemId, null, oldArgs) };
                Actions.PerformAction(ModuleConstant.Main, ActionConstant.Request, typeof(T).Name + ActionConstant.Request, new RequestEventArgs(list));

            }
            return null;
        }

        /// <summary>
        /// Deletes the item's cached binary file when it exists. The preview is cleared before the
        /// row is removed, while FocusedArgs still identifies it. Items not in the list are
        /// ignored.
        /// </summary>
        protected EventArgs OnItemRemoved(string key, object sender, EventArgs e)
        {
            var args = (NewEventArgs<T>) e;
            NewEventArgs<T> arg = m_lvwList.FindArgs(args.UID);
            if (arg == null)
                return null;

            if (Disk.IsValidFile(arg.BinaryFilePath))
            {
                File.Delete(arg.BinaryFilePath);
                arg.BinaryFilePath = null;
            }
            if ((m_lvwList.FocusedArgs != null) && (m_lvwList.FocusedArgs.UID == arg.UID))
                Actions.PerformAction<T, StandardKeys>(m_previewModule, StandardKeys.Clear, this, null);

            m_lvwList.RemoveArgs(arg);
            return null;
        }
        #endregion

        /// <summary>
        /// Calls every command's enable callback with that command's stored access right.
        /// BeginUpdate/EndUpdate batches the resulting repaints, and EndUpdate runs even if a
        /// callback throws.
        /// </summary>
        private void UpdateStatus()
        {
            m_barManager.BeginUpdate();
            try
            {
                foreach (BarItem button in m_commandStatus.Keys)
                    m_commandStatus[button](button, m_commandText[button].AccessRight);
            }
            finally
            {
                m_barManager.EndUpdate();
            }
        }

        /// <summary>
        /// With Noaccess, at least one selected row is enough. Otherwise the whole selection, as
        /// owner items, must also pass the permission check for the given right: three selected
        /// rows with Update enable the command only if IsAuthorized accepts that array of three.
        /// </summary>
        protected void CanExecuteIfSelected(BarItem button, AccessRight accessRight)
        {
            if (accessRight == AccessRight.Noaccess)
                button.Enabled = Selection.Any();
            else
                button.Enabled = Selection.Any() && Shared.PermissionDB.IsAuthorized(m_lvwList.SelectionArgs.ToArray<IOwnerItem>(), accessRight);
        }

        /// <summary>
        /// Same as CanExecuteIfSelected, but exactly one row must be selected: zero or two rows
        /// disable the command.
        /// </summary>
        protected void CanExecuteIfOneSelected(BarItem button, AccessRight accessRight)
        {
            if (accessRight == AccessRight.Noaccess)
                button.Enabled = Selection.Count == 1;
            else
                button.Enabled = Selection.Count == 1 && Shared.PermissionDB.IsAuthorized(m_lvwList.SelectionArgs.ToArray<IOwnerItem>(), accessRight);
        }
        #endregion

        #region Implement IDisposable

        /// <summary>
        /// Unsubscribes from the static language event and the default module's events so they stop
        /// calling a disposed panel, then disposes the designer components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                LanguageService.LanguageChanged -= OnLanguageChanged;
                ModuleInfoCollection.DefaultModule.RemoveSupportedEvent(ModuleLogin.ConnectForm_UpdateCache,
                                                                 OnUpdateCache);
                ModuleInfoCollection.DefaultModule.RemoveSupportedEvent(ModuleLog.LogUpdatedConnectStatus, BasePanels_UpdatedConnectStatus);
                if (components != null)
                {
                    components.Dispose();
                }
                
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Designer

        /// <summary>
        /// Builds the bar manager with a single undockable, non-customisable top toolbar, the popup
        /// menu and the tree list. The list is multi-select, read-only and shows preview lines,
        /// with highlight and key events off until the constructor turns them on.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_barManager = new DevExpress.XtraBars.BarManager(this.components);
            this.bar1 = new DevExpress.XtraBars.Bar();
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.repositoryItemPictureEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemProgressBar();
            this.toolTipController1 = new DevExpress.Utils.ToolTipController(this.components);
            this.m_lvwList = new PELDEBEX.Library.BaseTreeList.ctrlBaseTreeList<NewEventArgs<T>>();
            this.popupMenu = new DevExpress.XtraBars.PopupMenu(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.m_barManager)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemPictureEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_lvwList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenu)).BeginInit();
            this.SuspendLayout();
            // 
            // m_barManager
            // 
            this.m_barManager.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.bar1});
            this.m_barManager.DockControls.Add(this.barDockControlTop);
            this.m_barManager.DockControls.Add(this.barDockControlBottom);
            this.m_barManager.DockControls.Add(this.barDockControlLeft);
            this.m_barManager.DockControls.Add(this.barDockControlRight);
            this.m_barManager.Form = this;
            this.m_barManager.MaxItemId = 13;
            this.m_barManager.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemPictureEdit1});
            this.m_barManager.ToolTipController = this.toolTipController1;
            // 
            // bar1
            // 
            this.bar1.BarName = "Tools";
            this.bar1.DockCol = 0;
            this.bar1.DockRow = 0;
            this.bar1.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.bar1.OptionsBar.DisableClose = true;
            this.bar1.OptionsBar.DisableCustomization = true;
            this.bar1.OptionsBar.RotateWhenVertical = false;
            this.bar1.OptionsBar.UseWholeRow = true;
            this.bar1.Text = "Tools";
            // 
            // repositoryItemPictureEdit1
            // 
            this.repositoryItemPictureEdit1.Name = "repositoryItemPictureEdit1";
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
            this.m_lvwList.EnableKeyEvents = false;
            this.m_lvwList.EnableHighlight = false;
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
            this.m_lvwList.ShowButtonMode = DevExpress.XtraTreeList.ShowButtonModeEnum.ShowOnlyInEditor;
            this.m_lvwList.Size = new System.Drawing.Size(392, 208);
            this.m_lvwList.TabIndex = 9;
            // 
            // popupMenu
            // 
            this.popupMenu.Manager = this.m_barManager;
            this.popupMenu.Name = "popupMenu";
            // 
            // BaseLogPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_lvwList);
            this.Controls.Add(this.barDockControlTop);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Name = "BaseLogPanel";
            this.Size = new System.Drawing.Size(392, 208);
            ((System.ComponentModel.ISupportInitialize)(this.m_barManager)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemPictureEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_lvwList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenu)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        #region Action

        /// <summary>
        /// Parameterless wrapper so RefreshData can be queued as a MethodInvoker.
        /// </summary>
        private void DoRefreshData()
        {
            RefreshData();
        }
        /// <summary>
        /// Runs on the UI thread after a successful refresh: it re-enables commands for the new
        /// rows and focuses the first row.
        /// </summary>
        private void FinishLoadData()
        {
            UpdateStatus();
            m_lvwList.MoveFocusToTop();
        }

        #endregion

        /// <summary>
        /// Per-command record kept so captions and hints can be re-translated and the access right
        /// passed to enable callbacks and submenu execution.
        /// </summary>
        private class CommandText
        {
            public string CaptionId { get; set; }

            public string HintId { get; set; }

            public AccessRight AccessRight { get; set; }
        }
    }
}

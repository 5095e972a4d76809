/*
 * Loads the items of type T that belong to the first entity of the last request, shows them in the
 * tree list, and can show a preview module below the list. RefreshData clears the list, creates
 * the load worker once, captures the UI scheduler and starts a load only if none is running. When
 * a load completes, the query it ran is compared with the latest one: a mismatch starts the load
 * again, a match fills the list on the UI thread. An item-updated event triggers a refresh when an
 * item not yet listed is related to the request's first entity, and drops onto the list either
 * associate items or move them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Base;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.DragDrop;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;
using PELDEBEX.Client.Framework.Translation;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.Library.BaseWorker;
using log4net;
using System.Reflection;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Library.BasePanels
{
    public abstract class BaseListPanel<T> : BaseLogPanel<T> where T : IGenericItem
    {
        /// <summary>
        /// OnDrop returns early when this is null or has no entities; the relation check,
        /// GetCopyWorker and a move without a drag parameter read Entities[0] directly.
        /// </summary>
        protected MultiEntityArgs m_lastRequest;

        /// <summary>
        /// Module id passed into the move and associate event args.
        /// </summary>
        protected string m_listModule;
        /// <summary>
        /// Module under which OnDrop performs the ADD action.
        /// </summary>
        protected string m_logModule;

        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private DevExpress.XtraEditors.SplitterControl m_sptPreview;
        private DevExpress.XtraEditors.PanelControl m_pnlPreview;

        /// <summary>
        /// Created on the first RefreshData and reused for every later load.
        /// </summary>
        private LoadWorker<T> m_listWorker;
        /// <summary>
        /// True from the start of a load until a completed load matches the latest query, so at
        /// most one BeginRun is outstanding; refreshes made meanwhile only replace m_queryParam.
        /// </summary>
        private bool m_isRefreshingCache;
        /// <summary>
        /// Lets worker completions post RefreshCache and FillData back to the thread that made the
        /// first RefreshData call.
        /// </summary>
        private TaskScheduler m_scheduler;
        /// <summary>
        /// Most recently requested query, compared on completion with the query the worker actually
        /// ran.
        /// </summary>
        private QueryParam m_queryParam;
        /// <summary>
        /// Created the first time the preview is shown, then kept and only hidden.
        /// </summary>
        private IModule m_previewModuleInstance;

        private System.ComponentModel.IContainer components = null;

        protected BaseListPanel(IBaseDB<T> database, int iconIndex, string viewModule, string logModule, string listModule, string previewModule)
            : base(database, iconIndex, viewModule, previewModule)
        {
            InitializeComponent();
            InitializePreview();

            m_listModule = listModule;
            m_logModule = logModule;

            // Drops of T are routed to OnDrop, and moves within the list are routed to OnMoveDrop.
            InitDrop<T>(OnDrop, OnMoveDrop);
        }

        protected override void DisposeModule()
        {
            // Reverses the subscription made in RegisterHandlers.
            ModuleInfoCollection.DefaultModule.RemoveSupportedEvent(StandardModule.ITEM_UPDATED, OnItemUpdatedEvent);

            if (m_listWorker != null)
            {
                // A newly built delegate still removes the handler, because delegates compare by
                // target and method.
                m_listWorker.WorkerException -= new AsyncWorker<bool, IList<NewEventArgs<T>>>.WorkerExceptionDelegate(m_listWorker_WorkerException);
                m_listWorker.WorkerCompleted -= new AsyncWorker<bool, IList<NewEventArgs<T>>>.WorkerCompletedDelegate(m_listWorker_WorkerCompleted);
            }
        }

        public override void RegisterHandlers()
        {
            base.RegisterHandlers();

            ModuleInfoCollection.DefaultModule.AddSupportedEvent(StandardModule.ITEM_UPDATED, OnItemUpdatedEvent, false);
        }        

        /// <summary>
        /// The empty override keeps the base fully-painted handling from running.
        /// </summary>
        protected override void BaseLogPanel_FullyPainted(object sender, EventArgs e)
        {  
        }

        protected virtual EventArgs OnItemUpdatedEvent(string key, object sender, EventArgs e)
        {
            // Only an exact type match is handled; the method returns null on every path.
            if (e.GetType() != typeof(ItemUpdatedEventArgs<NewEventArgs<T>>))
                return null;

            ItemUpdatedEventArgs<NewEventArgs<T>> ev = (ItemUpdatedEventArgs<NewEventArgs<T>>)e;
            
            bool bRefresh = false;
            for (int i = 0; i < ev.Args.Count; i++)
            {
                NewEventArgs<T> iev = ev.Args[i];
                // The server relation lookup runs only for items not already in the list, and only
                // when a request exists. If any relation's LeftId and LeftType match the request's
                // first entity, the list refreshes.
                if (m_lvwList.FindArgs(iev.UID) == null && m_lastRequest != null)
                {
                    IList<ItemRelation> relationItems = ServerProvider.Server.ItemRelationDB.ListAll(ItemType, iev.Item.ItemId);
                    foreach (ItemRelation ir in relationItems)
                    {
                        if (m_lastRequest.Entities[0].Id == ir.LeftId && m_lastRequest.Entities[0].EntityType == ir.LeftType)
                        {
                            bRefresh = true;
                            // Exits only the relation loop; the remaining updated items are still
                            // checked.
                            break;
                        }
                    }
                }
            }

            // Refreshes at most once, however many updated items matched.
            if (bRefresh)
                RefreshData();

            return null;
        }

        public override bool IsArgsVisible(NewEventArgs<T> args)
        {
            return true;
        }

        public override bool IsFilteringAllowed()
        {
            return true;
        }

        protected override CopyWorker<T> GetCopyWorker()
        {
            // Copies target the entity of the last request's first entry.
            return new CopyWorker<T>(m_lvwList, Database, ItemType, m_lastRequest.Entities[0].Entity, m_viewModule);
        }

        public override void InitArgs()
        {  
        }

        protected override void RefreshData()
        {
            // The list stays empty until FillData runs for the matching load.
            m_lvwList.ResetAll();

            try
            {
                if (m_listWorker == null)
                {
                    m_listWorker = GetLoadWorker();
                    m_listWorker.WorkerException += new AsyncWorker<bool, IList<NewEventArgs<T>>>.WorkerExceptionDelegate(m_listWorker_WorkerException);
                    m_listWorker.WorkerCompleted += new AsyncWorker<bool, IList<NewEventArgs<T>>>.WorkerCompletedDelegate(m_listWorker_WorkerCompleted);
                    // FromCurrentSynchronizationContext throws when the current thread has no
                    // synchronization context; that exception is caught below and only logged.
                    m_scheduler = TaskScheduler.FromCurrentSynchronizationContext();
                }
                // Updated even while a load is running; the completion handler notices the change
                // and loads again.
                m_queryParam = GetLoadParam();

                if (!m_isRefreshingCache)
                {
                    m_isRefreshingCache = true;
                    RefreshCache();
                }
            }
            catch (Exception ex)
            {
                // Refresh failures are logged, not shown to the user.
                s_log.Error(string.Format(LanguageConstKey.ExceptionRefreshing, ItemName.ToLower()), ex);
            }
        }

        private void RefreshCache()
        {
            // The query is copied into the worker before each run so that completion can compare
            // it against m_queryParam.
            m_listWorker.QueryParam = m_queryParam;

            m_listWorker.BeginRun(false, true, false, PELDEBEX.Client.Global.Global.FrmMain);
        }

        private void m_listWorker_WorkerException(object sender, Exception e)
        {
            string caption = LanguageService.GetString(LanguageConstKey.Error);
            PELDEBEXMessageBox.Show(e.Message, caption);
        }

        private void m_listWorker_WorkerCompleted(
            object sender, bool commit, IList<NewEventArgs<T>> ret)
        {
            // If request has been changed then request again.
            if (!m_listWorker.QueryParam.Equals(m_queryParam))
            {
                // Example: the user switches from entity A to B while A is loading. The worker
                // holds A's query and m_queryParam holds B's, so A's results are dropped and B is
                // loaded; m_isRefreshingCache stays true.
                Task.Factory.StartNew(RefreshCache, Task.Factory.CancellationToken, TaskCreationOptions.None, m_scheduler);
                return;
            }

            m_isRefreshingCache = false;

            // The results are passed as task state to FillData, which runs on the captured
            // scheduler.
            Task.Factory.StartNew(FillData, ret, Task.Factory.CancellationToken, TaskCreationOptions.None, m_scheduler);
        }

        private void FillData(object param)
        {
            // Set for the bulk add and reset in finally, even when the add throws.
            TreeList.IfLoading = true;
            try
            {
                TreeList.AddArgsRange((IList<NewEventArgs<T>>)param, true);
            }
            catch (Exception ex)
            {
                s_log.Error(LanguageConstKey.CannotAddItemToList, ex);
                
                PELDEBEXMessageBox.Show(
                    LanguageConstKey.ErrorOccured, 
                    LanguageConstKey.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);

                // Skips moving the focus after a failed add; the finally block still runs.
                return;
            }
            finally
            {
                TreeList.IfLoading = false;
            }
            // After a successful fill, focus goes to the first row.
            TreeList.MoveFocusToTop();
        }

        protected virtual void OnLoadCompleted()
        {
        }

        /// <summary>
        /// The default null turns the preview off; subclasses supply a config to enable it.
        /// </summary>
        protected virtual ItemListConfig GetItemListConfig()
        {
            return null;
        }

        protected override void Preview()
        {
            if (string.IsNullOrEmpty(m_previewModule))
                return;

            ItemListConfig itemListConfig = GetItemListConfig();
            if (itemListConfig == null)
                return;

            SuspendLayout();
            try
            {
                if (itemListConfig.ShowPreview)
                {
                    if (m_previewModuleInstance == null)
                    {
                        // Created only once; the instance id always ends in ":1".
                        m_previewModuleInstance = ModuleInfoCollection.InstanceOf()[m_previewModule].CreateModule(this, true);
                        m_previewModuleInstance.InstanceId = string.Format("{0}:{1}", m_previewModule, "1");

                        UserControl control = (UserControl)m_previewModuleInstance;
                        control.Dock = DockStyle.Fill;
                        m_pnlPreview.Controls.Add(control);
                    }
                    this.m_sptPreview.Visible = true;
                    this.m_pnlPreview.Visible = true;
                    // A docked control brought to the front is laid out last, so the list fills
                    // the space left above the bottom-docked splitter and panel.
                    this.m_lvwList.BringToFront();
                }
                else
                {
                    // if it has init before, and now should be hide
                    if (m_previewModuleInstance != null)
                    {
                        // If the preview was never created, both controls are still hidden from
                        // InitializePreview.
                        this.m_sptPreview.Visible = false;
                        this.m_pnlPreview.Visible = false;
                    }
                }

                // Runs whether or not the preview is shown.
                base.Preview();
            }
            finally
            {
                // Performs the layout suspended above once, after all visibility changes are made.
                ResumeLayout(true);
            }
        }

        #region DragDrop
        /// <summary>
        /// Registers three drop kinds: NewEventArgs of TS and DragItem of TS with the default
        /// action both go to dropAction, and DragItem of TS with Move goes to moveAction. All three
        /// use the type name plus COPY as the authorization key.
        /// </summary>
        protected void InitDrop<TS>(DropActionDelegate dropAction,
            DropActionDelegate moveAction) where TS : IGenericItem
        {
            // Support drop item to this list
            string moduleId = typeof(TS).Name;
            string authKey = moduleId + StandardFunction.COPY;
            PELDEBEX.Client.DragDrop.Facade.AddSupportedDrop(this, typeof(NewEventArgs<TS>),
                10, moduleId, authKey, OnDropEffect, dropAction);

            // Support drag-n-drop item on this list
            PELDEBEX.Client.DragDrop.Facade.AddSupportedDrop(this, typeof(DragItem<TS>),
                10, moduleId, authKey, OnDropEffect, dropAction); // Allow drag-n-drop a item from this list
            PELDEBEX.Client.DragDrop.Facade.AddSupportedDrop(this,
                typeof(DragItem<TS>), DragDropAction.Move, 10,
                moduleId, authKey, OnDropEffect, moveAction); // Allow move a item within this list
        }

        /// <summary>
        /// Reports Copy for every drop, whatever the data.
        /// </summary>
        private static DragDropEffects OnDropEffect(object data, IDragParam param)
        {
            return DragDropEffects.Copy;
        }

        private void OnMoveDrop(object args, IDragParam param)
        {
            DragItem<T> dragItem = (DragItem<T>)args;
            IEntityItem destEntity, parentEntity;
            // With no drag parameter, the move targets the last request's first entity and its
            // parent. Otherwise the parameter must be a CopyItemParam.
            if (param == null)
            {
                destEntity = m_lastRequest.Entities[0];
                parentEntity = m_lastRequest.ParentEntity;
            }
            else
            {
                destEntity = ((CopyItemParam)param).DestEntity;
                parentEntity = ((CopyItemParam)param).ParentEntity;
            }

            MoveWorker<T> worker = new MoveWorker<T>(m_lvwList);
            MoveEventArgs<DragItem<T>, NewEventArgs<T>> e = new MoveEventArgs<DragItem<T>, NewEventArgs<T>>(m_listModule,
                dragItem, dragItem.Args, destEntity,
                parentEntity);
            // Runs the move against this panel's list with the main form as owner.
            worker.Run(e, true, true, PELDEBEX.Client.Global.Global.FrmMain);
        }

        private void OnDrop(object args, IDragParam param)
        {
            // Without a request there is no entity to associate the dropped items with.
            if (m_lastRequest == null || m_lastRequest.Entities.Length == 0)
            {
                return;
            }

            // The drop data must be an array of NewEventArgs of T. ParentEntity is dereferenced,
            // so the request must have one.
            NewEventArgs<T>[] dragItems = (NewEventArgs<T>[])args;
            AssociateEventArgs<T> e = new AssociateEventArgs<T>(m_listModule,
                dragItems, this.m_lastRequest.Entities[0].EntityType,
                this.m_lastRequest.Entities[0], this.m_lastRequest.ParentEntity.EntityType,
                this.m_lastRequest.ParentEntity);
            // Associates the dropped items with the request's first entity through the ADD action
            // of the log module.
            Actions.PerformAction<T, StandardKeys>(m_logModule, StandardKeys.ADD, this, e);
        }
        #endregion DragDrop

        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removes the drop registrations made by InitDrop.
                PELDEBEX.Client.DragDrop.Facade.RemoveSupportedDrop(this);
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "BaseListPanel";
            this.Size = new System.Drawing.Size(714, 257);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Both controls dock to the bottom. Since the panel is added last, it docks lowest and the
        /// splitter sits just above it.
        /// </summary>
        private void InitializePreview()
        {
            this.m_sptPreview = new DevExpress.XtraEditors.SplitterControl();
            this.m_pnlPreview = new DevExpress.XtraEditors.PanelControl();
            // 
            // m_pnlPreview
            // 
            this.m_pnlPreview.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.m_pnlPreview.Location = new System.Drawing.Point(0, 386);
            this.m_pnlPreview.Name = "m_pnlPreview";
            this.m_pnlPreview.Size = new System.Drawing.Size(1000, 450);
            this.m_pnlPreview.TabIndex = 22;
            // 
            // m_sptPreview
            // 
            this.m_sptPreview.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.m_sptPreview.Location = new System.Drawing.Point(0, 381);
            this.m_sptPreview.Name = "m_sptPreview";
            this.m_sptPreview.Size = new System.Drawing.Size(1000, 5);
            this.m_sptPreview.TabIndex = 23;
            this.m_sptPreview.TabStop = false;
            this.Controls.Add(this.m_sptPreview);
            this.Controls.Add(this.m_pnlPreview);
            // Both stay hidden until Preview finds a config with ShowPreview set.
            this.m_sptPreview.Visible = false;
            this.m_pnlPreview.Visible = false;
        }
        #endregion

    }
}

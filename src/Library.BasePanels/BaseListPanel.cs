/*
 * Abstract base for panels that list items of type T related to the entity in the last request.
 * The constructor registers drop targets. A plain drop asks the log module to associate the
 * dropped items with the current entity, and a move drop runs a MoveWorker. When an item-updated
 * event names an item that is not in the list but is related to the requested entity, the list
 * reloads. RegisterHandlers and DisposeModule add and remove that event handler as a pair, and
 * Dispose removes the drop registrations.
 */
using PELDEBEX.Client.Access.Proxy; using PELDEBEX.Client.DragDrop; using PELDEBEX.Client.Framework; using PELDEBEX.Client.Framework.DragDrop; using PELDEBEX.Client.Framework.Default.EventArgs; using PELDEBEX.Client.Framework.Generic; using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs; using PELDEBEX.ServerCluster.Common; using log4net; using System.Collections.Generic; using System.ComponentModel; using System.Linq; using System.Reflection;
using PELDEBEX.Client.Framework.Base; using System;
using Library.BasePanels.Components; using System.Windows.Forms;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.Client.Framework.Business; using PELDEBEX.Client.Global;
namespace Library.BasePanels
{
    public abstract class BaseListPanel<T> : BaseLogPanel<T> where T : IGenericItem
    {
        private static readonly ILog m_logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The request whose first entity and parent entity define what is listed. DropItem and
        /// OnItemUpdatedEvent skip their work when it is null. GetCopyWorker, and MoveItem when
        /// called without a param, read Entities[0] directly.
        /// </summary>
        protected MultiEntityArgs m_lastRequest;
        protected string m_listModule;
        protected string m_logModule;


        #region Component Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>.
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Undoes the drop registrations made by InitDrop in the constructor.
                Facade.removeSupportedDrop(this);
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // BaseListPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "BaseListPanel";
            this.Size = new System.Drawing.Size(714, 257);
            this.ResumeLayout(false);

        }
        #endregion
        protected BaseListPanel(IBaseDB<T> database, int iconIndex, string viewModule, string logModule, string listModule)
            : base(database, iconIndex, viewModule, string.Empty)
        {
            InitializeComponent();
            m_listModule = listModule;
            m_logModule = logModule;

            // Registers drops of T with DropItem for copy drops and MoveItem for move drops.
            this.InitDrop<T>(DropItem, MoveItem);
        }

        protected override void DisposeModule()
        {
            // Must stay the mirror of the subscription in RegisterHandlers, or the handler keeps
            // firing for a disposed module.
            ModuleInfoCollection.DefaultModule.RemoveSupportedEvent("Default.EventKeys.ItemUpdated", OnItemUpdatedEvent);
        }

        public override void RegisterHandlers()
        {
            base.RegisterHandlers();
            ModuleInfoCollection.DefaultModule.AddSupportedEvent("Default.EventKeys.ItemUpdated", OnItemUpdatedEvent);
        }

        protected override void BaseLogPanel_FullyPainted(object sender, System.EventArgs e)
        {
        }

        protected virtual EventArgs OnItemUpdatedEvent(string key, object sender, EventArgs e)
        {
            // The type must match exactly, so args of any other type, including a derived type,
            // are ignored. The handler always returns null.
            if (e.GetType() != typeof(ItemUpdatedEventArgs<NewEventArgs<T>>))
                return null;

            ItemUpdatedEventArgs<NewEventArgs<T>> args = (ItemUpdatedEventArgs<NewEventArgs<T>>)e;

            bool needRefreshFlag = false;

            for (int i = 0; i < args.Args.Count; i++)
            {
                NewEventArgs<T> updatedArg = args.Args[i];
                // Only updated items that are not already in the list trigger a relation lookup.
                // Items already shown are not handled here.
                var currentArg = m_lvwList.FindArgs(updatedArg.UID);

                if (currentArg == null && m_lastRequest != null)
                {
                    var allRelation = ServerProvider.Server.ItemRelationDB.ListAll(this.ItemType, updatedArg.Item.ItemId);

                    foreach (var relation in allRelation)
                    {
                        // A relation matches when its left id and left type equal the requested
                        // first entity. The break leaves only the inner loop, so the remaining
                        // updated args are still checked.
                        if (m_lastRequest.Entities[0].Id == relation.LeftId && m_lastRequest.Entities[0].EntityType == relation.LeftType)
                        {
                            needRefreshFlag = true;
                            break;
                        }
                    }

                }
            }

            // The reload runs at most once per event, however many updated items matched.
            if (needRefreshFlag)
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
            // The copy source is the Entity of the first requested entity.
            return new CopyWorker<T>(m_lvwList, this.Database, this.ItemType, m_lastRequest.Entities[0].Entity, this.m_viewModule);
		}

        public override void InitArgs()
        {
        }


        protected override void RefreshData()
        {
            // The list is cleared before loading starts, so if creating or starting the load
            // worker throws, the list stays empty and the error is only logged.
            m_lvwList.ResetAll();
            try
            {
                var worker = GetLoadWorker();

                worker.BeginRun(false, true, false, Global.FrmMain);
            }
            catch (System.Exception exp)
            {
                m_logger.Error(string.Format("Failed to reload '{0}' list!", this.ItemName.ToLower()), exp);
            }
        }

        protected override void Preview()
        {
        }

        protected void InitDrop<TS>(DropActionDelegate dropAction, DropActionDelegate moveAction) where TS : IGenericItem
        {
            // The folder key is the type name plus "s", so a type named Order gives "Orders".
            string itemType = typeof(TS).Name;
            string folderNameKey = itemType + "s";
            // Registers two copy drops, one for a NewEventArgs of TS and one for a DragItem of TS,
            // plus a MoveDrop for a DragItem of TS. All three use the same priority of 10 and the
            // same effect callback.
            Facade.addSupportedDrop(this, typeof(NewEventArgs<TS>), 10, itemType, folderNameKey, DropCallEffect, dropAction);
            Facade.addSupportedDrop(this, typeof(DragItem<TS>), 10, itemType, folderNameKey, DropCallEffect, dropAction);
            Facade.addSupportedDrop(this, typeof(DragItem<TS>), DropType.MoveDrop, 10, itemType, folderNameKey, DropCallEffect, moveAction);
        }

        private static DragDropEffects DropCallEffect(object obj, IBaseParam param)
        {
            // Returns Copy for every registration, including the move drop.
            return DragDropEffects.Copy;
        }

        private void MoveItem(object obj, IBaseParam param)
        {
            //Get the info of the item which will be moved
            DragItem<T> di = (DragItem<T>)obj;

            IEntityItem entity;
            IEntityItem parentEntity;
            // Without a param, the move targets the current request's first entity and its parent.
            // Otherwise the param must be a CopyItemParam, or the cast throws.
            if (param == null)
            {
                entity = m_lastRequest.Entities[0];
                parentEntity = m_lastRequest.ParentEntity;
            }
            else
            {
                CopyItemParam cParam = (CopyItemParam)param;
                entity = cParam.DestEntity;
                parentEntity = cParam.ParentEntity;
            }
            MoveWorker<T> mw = new MoveWorker<T>(m_lvwList);

            // The move args carry the list module, the dragged item, the item's own args, and the
            // target and parent entities.
            MoveEventArgs<DragItem<T>, NewEventArgs<T>> args = new MoveEventArgs<DragItem<T>, NewEventArgs<T>>(m_listModule, di, di.Args, entity, parentEntity);
            mw.Run(args, true, true, Global.FrmMain);
        }

        private void DropItem(object obj, IBaseParam param)
        {
            // Without a requested entity there is no target to associate with, so the drop is
            // ignored.
            if (m_lastRequest == null || m_lastRequest.Entities.Length == 0)
                return;

            // The cast expects the dropped object to be an array of NewEventArgs of T.
            NewEventArgs<T>[] args = (NewEventArgs<T>[])obj;
            // ParentEntity must not be null here, because its EntityType is read while the args
            // are built.
            AssociateEventArgs<T> assArgs = new AssociateEventArgs<T>(m_listModule, args, m_lastRequest.Entities[0].EntityType, m_lastRequest.Entities[0], m_lastRequest.ParentEntity.EntityType, m_lastRequest.ParentEntity);
            // The association itself is carried out by the log module's Associate action, not by
            // this panel.
            PELDEBEX.Client.Framework.Actions.PerformAction<T, PELDEBEX.Client.Framework.Generic.StandardKeys>(m_logModule, PELDEBEX.Client.Framework.Generic.StandardKeys.Associate, this, assArgs);
        }

        protected void CanExecuteIfSelected(DevExpress.XtraBars.BarButtonItem button)
        {
            // Enabled when at least one item is selected.
            button.Enabled = this.Selection.Any();
        }

        protected void CanExecuteIfOneSelected(DevExpress.XtraBars.BarButtonItem button)
        {
            // Enabled only when exactly one item is selected.
            button.Enabled = this.Selection.Count == 1;
        }
    }
}

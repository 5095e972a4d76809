/*
 * Four document panels share one set of column, row, caption and filter helpers in
 * DocumentColumns: two log panels and two entity list panels, each built on one of two panel base
 * libraries. Each panel binds to the server table for its item type and lays its rows out with
 * GetDataTable. It fills each row with GetDataRow and captions the columns with SetColName. The
 * list panels store the entity request in ShowEntity and refresh; their load worker then keeps
 * only the documents whose relations point at that entity. DocumentLogPanelP and
 * DocumentListPanelP first ask for confirmation through ConfirmRemove before they remove anything.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Icon;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Library.BasePanels;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;
using ServerStandIn;

namespace Example
{
    /// <summary>
    /// the columns of the document panels: name, date and an unread mark
    /// </summary>
    public static class DocumentColumns
    {
        /// <summary>
        /// These strings serve both as DataTable column names and as tree list column keys, so
        /// GetDataTable, GetDataRow, SetColName and the Customize calls must all use these same
        /// constants.
        /// </summary>
        public const string Name = "Name";
        public const string Date = "Date";
        public const string Unread = "Unread";

        /// <summary>
        /// the unread mark: icon 3 of the control icons
        /// </summary>
        public static readonly ImageComboBoxItem[] UnreadItems = { new ImageComboBoxItem(string.Empty, true, 3) };

        /// <summary>
        /// the documents of a type on the server
        /// </summary>
        public static IBaseDB<Document> Documents(ItemType itemType)
        {
            // Casts the server to ServerStub, so ServerProvider.Server must hold a ServerStub, set
            // by Program.Start before any panel is built; every panel constructor calls this in
            // its base call.
            return ((ServerStub)ServerProvider.Server).Items<Document>(itemType);
        }

        /// <summary>
        /// Fixes the row layout: Name as string, Date as DateTime and Unread as bool, where the
        /// bool value true is the one that UnreadItems maps to an image.
        /// </summary>
        public static DataTable GetDataTable()
        {
            DataTable table = new DataTable();
            table.Columns.Add(Name, typeof(string));
            table.Columns.Add(Date, typeof(DateTime));
            table.Columns.Add(Unread, typeof(bool));
            return table;
        }

        /// <summary>
        /// Always returns true, so every loaded document gets a row. With the data Program seeds,
        /// documents 2 and 3 are marked new for the login user, so only their rows carry the Unread
        /// mark.
        /// </summary>
        public static bool GetDataRow(NewEventArgs<Document> args, DataRow row)
        {
            // Setting a cell by column name throws ArgumentException if the table lacks that
            // column, which is why the row must come from a table built by GetDataTable.
            row[Name] = args.Item.BinaryFileFriendlyName;
            row[Date] = args.Item.ItemTimestamp;
            // Asks the server once per row, always for the login user, not for the document's
            // owner.
            row[Unread] = ServerProvider.Server.ItemNewDB.IsNew(args.Item.ItemType, args.Item.ItemId, Global.LoginUserId);
            return true;
        }

        public static void SetColName(ctrlBaseTreeList<NewEventArgs<Document>> treeList)
        {
            // Captions come from the language service by key; the columns must already exist under
            // the names from GetDataTable, because the tree list is indexed by those names.
            treeList.Columns[Name].Caption = LanguageService.GetString("Column.Name");
            treeList.Columns[Date].Caption = LanguageService.GetString("Column.Date");
            treeList.Columns[Unread].Caption = LanguageService.GetString("Column.Unread");
        }

        /// <summary>
        /// the documents related to the entity
        /// </summary>
        public static IList<NewEventArgs<Document>> Related(IList<NewEventArgs<Document>> documents, EntityBase entity)
        {
            // For each document, lists that item's relations from the server and keeps the
            // document if any relation has the entity on its left side, matching both type and id.
            // Example with the seeded relations: SubItem 2 relates to items 1 and 2 and SubItem 3
            // to item 3, so filtering for SubItem 2 keeps documents 1 and 2 of those loaded. This
            // costs one server query per document; an empty input gives an empty list.
            return documents.Where(d => ServerProvider.Server.ItemRelationDB.ListAll(d.Item.ItemType, d.Item.ItemId)
                                                         .Any(r => r.LeftType == entity.EntityType && r.LeftId == entity.Id)).ToList();
        }

        /// <summary>
        /// asks whether to remove the selected documents
        /// </summary>
        public static bool ConfirmRemove(Control owner, int count)
        {
            // The count is the format argument of the message. Only Yes returns true, so No or
            // closing the box cancels.
            return PELDEBEXMessageBox.Show(owner, LanguageService.GetString("Msg.ConfirmRemove", count), LanguageService.GetString("Caption.ConfirmRemove"),
                                           MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }
    }

    /// <summary>
    /// log of the login user's documents (Library.BasePanels)
    /// </summary>
    public class DocumentLogPanelG : global::Library.BasePanels.BaseLogPanel<Document>
    {
        /// <summary>
        /// Binds to the OpenOrder table. Each lambda enables the button it is given only while
        /// Selection has items.
        /// </summary>
        public DocumentLogPanelG()
            : base(DocumentColumns.Documents(ItemType.OpenOrder), 0, Program.ViewModule, Program.PreviewModule)
        {
            OpenButton = AddCommandButton("Command.Open", "Command.Open.Hint", 1, true, false, Open, b => b.Enabled = Selection.Any());
            RemoveButton = AddCommandButton("Command.Remove", "Command.Remove.Hint", 2, true, false, Remove, b => b.Enabled = Selection.Any());
            AddCommandButton("Command.Copy", "Command.Copy.Hint", 4, true, true, Copy, b => b.Enabled = Selection.Any());
        }

        /// <summary>
        /// Must agree with the table passed to the base constructor; both name OpenOrder.
        /// </summary>
        protected override ItemType ItemType
        {
            get { return ItemType.OpenOrder; }
        }

        protected override string ItemName
        {
            get { return "Document"; }
        }

        protected override string ItemNamePlural
        {
            get { return "Documents"; }
        }

        /// <summary>
        /// m_lvwList is the base's tree list, and its columns were built from GetDataTable.
        /// </summary>
        protected override void SetColName()
        {
            DocumentColumns.SetColName(m_lvwList);
        }

        public override bool GetDataRow(NewEventArgs<Document> log, DataRow row)
        {
            return DocumentColumns.GetDataRow(log, row);
        }

        public override DataTable GetDataTable()
        {
            return DocumentColumns.GetDataTable();
        }

        /// <summary>
        /// The date column gets date formatting, and the Unread column draws UnreadItems images
        /// instead of the bool: a true cell shows image 3, and a false cell matches no item and
        /// shows nothing.
        /// </summary>
        public override void CustomizeColumns()
        {
            CustomizeDateColumn(DocumentColumns.Date, "Column.Date");
            CustomizeImageListColumn(DocumentColumns.Unread, ControlIconList.ImageList, DocumentColumns.UnreadItems, LanguageService.GetString("Column.Unread"));
        }
    }

    /// <summary>
    /// the documents of an entity (Library.BasePanels)
    /// </summary>
    public class DocumentListPanelG : global::Library.BasePanels.BaseListPanel<Document>
    {
        /// <summary>
        /// Same commands as DocumentLogPanelG, but the enabling rule comes from the base's
        /// CanExecuteIfSelected.
        /// </summary>
        public DocumentListPanelG()
            : base(DocumentColumns.Documents(ItemType.OpenOrder), 0, Program.ViewModule, Program.LogModuleG, Program.ListModuleG)
        {
            OpenButton = AddCommandButton("Command.Open", "Command.Open.Hint", 1, true, false, Open, CanExecuteIfSelected);
            RemoveButton = AddCommandButton("Command.Remove", "Command.Remove.Hint", 2, true, false, Remove, CanExecuteIfSelected);
            AddCommandButton("Command.Copy", "Command.Copy.Hint", 4, true, true, Copy, CanExecuteIfSelected);
        }

        /// <summary>
        /// shows the documents of the entity
        /// </summary>
        public void ShowEntity(IEntityItem entity, IEntityItem parent)
        {
            // The request must be stored before RefreshData, because the load worker reads its
            // first entity. The parent is kept in the request, but this panel's worker filters by
            // the entity alone.
            m_lastRequest = new MultiEntityArgs(new[] { entity }, parent);
            RefreshData();
        }

        protected override ItemType ItemType
        {
            get { return ItemType.OpenOrder; }
        }

        protected override string ItemName
        {
            get { return "Document"; }
        }

        protected override void SetColName()
        {
            DocumentColumns.SetColName(m_lvwList);
        }

        public override bool GetDataRow(NewEventArgs<Document> log, DataRow row)
        {
            return DocumentColumns.GetDataRow(log, row);
        }

        public override DataTable GetDataTable()
        {
            return DocumentColumns.GetDataTable();
        }

        public override void CustomizeColumns()
        {
            CustomizeDateColumn(DocumentColumns.Date, "Column.Date");
            CustomizeImageListColumn(DocumentColumns.Unread, ControlIconList.ImageList, DocumentColumns.UnreadItems, LanguageService.GetString("Column.Unread"));
            // Unlike DocumentLogPanelG, this panel applies the captions again after customizing
            // the columns.
            SetColName();
        }

        protected override global::Library.BasePanels.LoadWorker<Document> GetLoadWorker()
        {
            // Reads the first entity of m_lastRequest, so a load needs a request stored first, as
            // ShowEntity does. Only the first entity is used.
            return new EntityLoadWorker(this, Database, ItemType, m_lastRequest.Entities[0].Entity);
        }

        /// <summary>
        /// copies the selected documents with the entity they come from
        /// </summary>
        protected override void Copy()
        {
            // Copies the current selection, with the main form that Program.Main sets as owner.
            GetCopyWorker().Run(Selection, true, true, Global.FrmMain);
        }

        /// <summary>
        /// Holds its entity from construction, so each load filters by the entity that was current
        /// when GetLoadWorker ran.
        /// </summary>
        private class EntityLoadWorker : global::Library.BasePanels.LoadWorker<Document>
        {
            private readonly EntityBase m_entity;

            public EntityLoadWorker(ITreeListHost<NewEventArgs<Document>> host, IBaseDB<Document> itemDB, ItemType itemType, EntityBase entity)
                : base(host, itemDB, itemType)
            {
                m_entity = entity;
            }

            protected override IList<NewEventArgs<Document>> LoadDB(DateTime fromTimestamp)
            {
                // Loads through the base worker first, then narrows the result to the documents
                // related to m_entity.
                return DocumentColumns.Related(base.LoadDB(fromTimestamp), m_entity);
            }
        }
    }

    /// <summary>
    /// log of the login user's documents (PELDEBEX.Library.BasePanels)
    /// </summary>
    public class DocumentLogPanelP : BaseLogPanel<Document>
    {
        /// <summary>
        /// Binds to the Binary table. The Remove button is tied to AccessRight.DeleteItem and kept
        /// in m_cmdDelete; Program grants that right to the login user for both item types.
        /// </summary>
        public DocumentLogPanelP()
            : base(DocumentColumns.Documents(ItemType.Binary), 0, Program.ViewModule, Program.PreviewModule)
        {
            OpenButton = AddCommandButton("Command.Open", "Command.Open.Hint", 1, true, false, Open, CanExecuteIfSelected);
            m_cmdDelete = AddCommandButton("Command.Remove", "Command.Remove.Hint", 2, true, false, Remove, CanExecuteIfSelected, AccessRight.DeleteItem);
            AddCommandButton("Command.Copy", "Command.Copy.Hint", 4, true, true, Copy, CanExecuteIfSelected);
        }

        protected override ItemType ItemType
        {
            get { return ItemType.Binary; }
        }

        protected override string ItemName
        {
            get { return "Document"; }
        }

        protected override void SetColName()
        {
            DocumentColumns.SetColName(m_lvwList);
        }

        public override bool GetDataRow(NewEventArgs<Document> log, DataRow row)
        {
            return DocumentColumns.GetDataRow(log, row);
        }

        public override DataTable GetDataTable()
        {
            return DocumentColumns.GetDataTable();
        }

        public override void CustomizeColumns()
        {
            CustomizeDateColumn(DocumentColumns.Date, "Column.Date");
            CustomizeImageListColumn(DocumentColumns.Unread, ControlIconList.ImageList, DocumentColumns.UnreadItems, LanguageService.GetString("Column.Unread"));
        }

        protected override bool OnRemove()
        {
            // Removal goes ahead only when the user answers Yes for the number of selected
            // documents; returning false cancels it.
            return DocumentColumns.ConfirmRemove(this, Selection.Count);
        }
    }

    /// <summary>
    /// the documents of an entity (PELDEBEX.Library.BasePanels), with the preview below them
    /// </summary>
    public class DocumentListPanelP : BaseListPanel<Document>
    {
        /// <summary>
        /// One instance serves both Config and GetItemListConfig, so settings changed through
        /// Config are the ones the base reads.
        /// </summary>
        private readonly ItemListConfig m_config = new ItemListConfig { ShowPreview = true };

        /// <summary>
        /// Unlike DocumentListPanelG, this panel also passes the preview module to its base.
        /// </summary>
        public DocumentListPanelP()
            : base(DocumentColumns.Documents(ItemType.Binary), 0, Program.ViewModule, Program.LogModuleP, Program.ListModuleP, Program.PreviewModule)
        {
            OpenButton = AddCommandButton("Command.Open", "Command.Open.Hint", 1, true, false, Open, CanExecuteIfSelected);
            m_cmdDelete = AddCommandButton("Command.Remove", "Command.Remove.Hint", 2, true, false, Remove, CanExecuteIfSelected, AccessRight.DeleteItem);
            AddCommandButton("Command.Copy", "Command.Copy.Hint", 4, true, true, Copy, CanExecuteIfSelected);
        }

        /// <summary>
        /// how the list is shown
        /// </summary>
        public ItemListConfig Config
        {
            get { return m_config; }
        }

        /// <summary>
        /// shows the documents of the entity
        /// </summary>
        public void ShowEntity(IEntityItem entity, IEntityItem parent)
        {
            // As in DocumentListPanelG, the request is stored before the refresh; here
            // GetLoadParam reads both the entity and its parent from it.
            m_lastRequest = new MultiEntityArgs(new[] { entity }, parent);
            RefreshData();
        }

        protected override ItemType ItemType
        {
            get { return ItemType.Binary; }
        }

        protected override string ItemName
        {
            get { return "Document"; }
        }

        protected override void SetColName()
        {
            DocumentColumns.SetColName(m_lvwList);
        }

        public override bool GetDataRow(NewEventArgs<Document> log, DataRow row)
        {
            return DocumentColumns.GetDataRow(log, row);
        }

        public override DataTable GetDataTable()
        {
            return DocumentColumns.GetDataTable();
        }

        public override void CustomizeColumns()
        {
            CustomizeDateColumn(DocumentColumns.Date, "Column.Date");
            CustomizeImageListColumn(DocumentColumns.Unread, ControlIconList.ImageList, DocumentColumns.UnreadItems, LanguageService.GetString("Column.Unread"));
            SetColName();
        }

        protected override ItemListConfig GetItemListConfig()
        {
            return m_config;
        }

        protected override QueryParam GetLoadParam()
        {
            // The parent is optional: a request without a parent gives a query with a null
            // ParentEntity. Entities[0] must exist.
            return new QueryParam { Entity = m_lastRequest.Entities[0].Entity, ParentEntity = m_lastRequest.ParentEntity == null ? null : m_lastRequest.ParentEntity.Entity };
        }

        protected override LoadWorker<Document> GetLoadWorker()
        {
            // No entity is passed in; the worker reads it from its QueryParam when it loads.
            return new EntityLoadWorker(this, Database, ItemType);
        }

        protected override bool OnRemove()
        {
            return DocumentColumns.ConfirmRemove(this, Selection.Count);
        }

        /// <summary>
        /// copies the selected documents with the entity they come from
        /// </summary>
        protected override void Copy()
        {
            GetCopyWorker().Run(Selection, true, true, Global.FrmMain);
        }

        private class EntityLoadWorker : LoadWorker<Document>
        {
            public EntityLoadWorker(ITreeListHost<NewEventArgs<Document>> host, IBaseDB<Document> itemDB, ItemType itemType)
                : base(host, itemDB, itemType)
            {
            }

            /// <summary>
            /// the documents of the query's entity
            /// </summary>
            protected override IList<NewEventArgs<Document>> LoadDB(DateTime fromTimestamp)
            {
                // Filters the base result by QueryParam.Entity rather than by a field, unlike the
                // worker of DocumentListPanelG.
                return DocumentColumns.Related(base.LoadDB(fromTimestamp), QueryParam.Entity);
            }
        }
    }
}

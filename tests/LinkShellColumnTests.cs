/*
 * Exercises three features of the example log panels. Link workers from two libraries link item 1
 * to items 2 and 3, with confirmations answered by Dialogs and results compared with the server's
 * links. LinkClient, reached through small subclasses, is checked for which entity types reach the
 * shell and business panel recorders. Column helper overrides add picture, progress, image-list
 * and combo columns whose editors, captions and cell texts are read back from the rendered grid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using Example;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.BaseWorker;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;
using PELDEBEX.Client.Framework.Main.Shell.EventArgs;
using PELDEBEX.Client.Framework.Main.Shell.Types;
using PELDEBEX.Client.Icon;
using PELDEBEX.ServerCluster.Common;
using Xunit;

namespace Tests
{
    /// <summary>
    /// links, showing an entity in the shell, column helpers
    /// </summary>
    public class LinkShellColumnTests
    {
        /// <summary>
        /// Records the Preview and RefreshList actions sent to the modules it is registered under.
        /// </summary>
        public class LinkListener : Receiver
        {
            public LinkListener()
            {
                Handle<Document, StandardKeys>(StandardKeys.Preview);
                Handle<Document, StandardKeys>(StandardKeys.RefreshList);
            }
        }

        /// <summary>
        /// Records what LinkClient sends under the shell, business panel and Select keys.
        /// </summary>
        public class ShellAndBusinessPanel : Receiver
        {
            public ShellAndBusinessPanel()
            {
                Handle<object, string>("Main.Shell.SupportedKeys.ShowNavBarItem");
                Handle<object, string>("Main.BusinessPanel.SupportedKeys.SelectItems");
                Handle<object, StandardKeys>(StandardKeys.Select);
            }
        }

        /// <summary>
        /// Exposes the protected LinkClient of each log panel.
        /// </summary>
        private class ShellLogG : DocumentLogPanelG
        {
            public void Show(EntityBase entity)
            {
                LinkClient(entity);
            }
        }

        private class ShellLogP : DocumentLogPanelP
        {
            public void Show(EntityBase entity)
            {
                LinkClient(entity);
            }
        }

        [Fact]
        public void LinkWorkersLinkTheItemsNotLinkedYetOnceConfirmed()
        {
            Ui.Run(() =>
            {
                using (App app = App.Start())
                using (Dialogs dialogs = new Dialogs(DialogResult.No, DialogResult.Yes, DialogResult.Yes))
                {
                    // The same listener type is registered under three module names; only the
                    // instance started under RefreshGroupSelectRowItemForm is kept and checked.
                    foreach (string module in new[] { "Opportunity.Module.Preview", "Opportunity.Module.SalePreview", "RefreshGroupSelectRowItem" })
                        ModuleInfoCollection.InstanceOf().Add(module, typeof(LinkListener));
                    LinkListener listener = Receiver.Start<LinkListener>("RefreshGroupSelectRowItemForm");
                    List<bool> results = new List<bool>();
                    // OpenOrder runs twice with the global LinkWorker and Binary once with the
                    // PELDEBEX one; the first run meets the first answer, No.
                    foreach (ItemType itemType in new[] { ItemType.OpenOrder, ItemType.OpenOrder, ItemType.Binary })
                    {
                        var list = itemType == ItemType.OpenOrder ? app.Form.LogG.TreeList : app.Form.LogP.TreeList;
                        var args = new LinkEventArgs<Document, NewEventArgs<Document>>(list.FindArgs(itemType + ":1").Item, itemType, new[] { list.FindArgs(itemType + ":2"), list.FindArgs(itemType + ":3") }, itemType);
                        AsyncWorker<LinkEventArgs<Document, NewEventArgs<Document>>, bool> worker = itemType == ItemType.OpenOrder
                            ? (AsyncWorker<LinkEventArgs<Document, NewEventArgs<Document>>, bool>)new global::Library.BasePanels.LinkWorker<Document, NewEventArgs<Document>>(list)
                            : new PELDEBEX.Library.BasePanels.LinkWorker<Document, NewEventArgs<Document>>(list);
                        worker.WorkerCompleted += (sender, ok, linked) => results.Add(linked);
                        // Before the second OpenOrder run, item 1 is already linked to item 2, so
                        // only item 3 is left to link.
                        if (itemType == ItemType.OpenOrder && results.Count == 1)
                            app.Server.Insert(new ItemLink { PrimaryType = itemType, PrimaryId = 1, SecondaryType = itemType, SecondaryId = 2 });
                        worker.Run(args);
                        // Each run's result matches whether item 1 ended up linked to item 3.
                        Assert.Equal(results.Last(), app.Server.Contains(itemType, 1, itemType, 3));
                    }
                    // The refused run gives false, the two confirmed runs true.
                    Assert.Equal(new[] { false, true, true }, results);
                    Assert.Equal(new[] { "Preview", "Preview", "RefreshList", "RefreshList" }, listener.Keys);
                    Assert.Equal("Link the openorders to the openorder?", dialogs.Texts[0]);
                    Assert.Contains("Add the 2 document items to the document 'Offer.pdf'?", dialogs.Texts[2]);
                }
            });
        }

        [Fact]
        public void LinkClientShowsTheEntityInTheShellForTheMappedEntityTypes()
        {
            Ui.Run(() =>
            {
                using (App app = App.Start())
                {
                    ModuleInfoCollection.InstanceOf().Add(ModuleConstant.Shell, typeof(ShellAndBusinessPanel));
                    ShellAndBusinessPanel shell = Receiver.Start<ShellAndBusinessPanel>(ModuleConstant.ENTITY_BUSINESS);
                    IEntityItem complainant = app.Server.AddEntity(EntityType.Complainant, 7, "Ms. Smith");
                    IEntityItem customer = app.Server.AddEntity(EntityType.Customer, 8, "ACME");

                    using (ShellLogG logG = new ShellLogG())
                    using (ShellLogP logP = new ShellLogP())
                    {
                        // Sale and hardware entities send nothing to the shell.
                        logG.Show(app.Entity(EntityType.Sale, 1).Entity);
                        logP.Show(app.Entity(EntityType.Hardware, 1).Entity);
                        Assert.Empty(shell.Keys);
                        logG.Show(complainant.Entity);
                        logP.Show(customer.Entity);
                    }

                    // The complainant leads to ShowNavBarItem and SelectItems, the customer to
                    // ShowNavBarItem and Select.
                    Assert.Equal(new[] { "Main.Shell.SupportedKeys.ShowNavBarItem", "Main.BusinessPanel.SupportedKeys.SelectItems", "Main.Shell.SupportedKeys.ShowNavBarItem", "Select" }, shell.Keys);
                    Assert.Equal(new[] { NavBarItemType.Complainants, NavBarItemType.Customer }, shell.Received.OfType<ShowNavBarItemArgs>().Select(a => a.Type).ToArray());
                    Assert.Equal(new[] { complainant, customer }, shell.Received.OfType<SelectItemsArgs>().Select(a => a.Items.Single()));
                }
            });
        }

        /// <summary>
        /// a log with a picture, a progress, a kind and a status column
        /// </summary>
        private class ColumnLogG : DocumentLogPanelG
        {
            public override DataTable GetDataTable()
            {
                // The base table gains the four columns that Columns.Row fills.
                return Columns.Table(base.GetDataTable());
            }

            public override bool GetDataRow(NewEventArgs<Document> log, DataRow row)
            {
                // Extra cells are filled first; the row is kept only if the base GetDataRow also
                // returns true.
                return Columns.Row(log, row) && base.GetDataRow(log, row);
            }

            public override void CustomizeColumns()
            {
                base.CustomizeColumns();
                // Each helper names a column added in GetDataTable; progress gets the caption
                // Done, kind the icon list with Kinds, status the Statuses list.
                CustomizeImageColumn("Picture");
                CustomizeProgressColumn("Progress", "Done");
                CustomizeImageListColumn("Kind", ControlIconList.ImageList, Columns.Kinds, "Kind");
                CustomizeComboListColumn("Status", Columns.Statuses, "Status");
            }
        }

        private class ColumnLogP : DocumentLogPanelP
        {
            public override DataTable GetDataTable()
            {
                return Columns.Table(base.GetDataTable());
            }

            public override bool GetDataRow(NewEventArgs<Document> log, DataRow row)
            {
                return Columns.Row(log, row) && base.GetDataRow(log, row);
            }

            public override void CustomizeColumns()
            {
                base.CustomizeColumns();
                CustomizeImageColumn("Picture");
                CustomizeProgressColumn("Progress", "Done");
                CustomizeImageListColumn("Kind", ControlIconList.ImageList, Columns.Kinds, "Kind");
                CustomizeComboListColumn("Status", Columns.Statuses, "Status");
            }
        }

        /// <summary>
        /// Column data shared by both column panels.
        /// </summary>
        private static class Columns
        {
            public static readonly ImageComboBoxItem[] Kinds = { new ImageComboBoxItem("Odd", 1, 1), new ImageComboBoxItem("Even", 0, 2) };
            public static readonly ComboBoxItem[] Statuses = { new ComboBoxItem("Draft"), new ComboBoxItem("Final") };

            public static DataTable Table(DataTable table)
            {
                table.Columns.Add("Picture", typeof(Image));
                table.Columns.Add("Progress", typeof(int));
                table.Columns.Add("Kind", typeof(int));
                table.Columns.Add("Status", typeof(string));
                return table;
            }

            public static bool Row(NewEventArgs<Document> log, DataRow row)
            {
                row["Picture"] = ControlIconList.ImageList.Images[0];
                // Values come from the item id: Progress is id × 25, so item 3 gives 75; Kind is
                // id % 2, 1 for odd ids, which Kinds maps to Odd; Status is Final below 3,
                // otherwise Draft.
                row["Progress"] = log.Item.ItemId * 25;
                row["Kind"] = log.Item.ItemId % 2;
                row["Status"] = log.Item.ItemId < 3 ? "Final" : "Draft";
                // Always true, so the base row decides.
                return true;
            }
        }

        [Fact]
        public void ColumnHelpersShowPicturesDatesProgressImagesAndComboTexts()
        {
            Ui.Run(() =>
            {
                using (App app = App.Start())
                {
                    foreach (Control panel in new Control[] { new ColumnLogG(), new ColumnLogP() })
                    {
                        // Each panel needs a shown form of its own before its log loads its four
                        // rows.
                        Form form = new Form { Size = new Size(900, 300) };
                        panel.Dock = DockStyle.Fill;
                        form.Controls.Add(panel);
                        form.Show();
                        var list = Ui.List(panel);
                        Ui.WaitFor(() => list.Nodes.Count == 4, "the log");

                        Assert.IsType<RepositoryItemPictureEdit>(list.Columns["Picture"].ColumnEdit);
                        Assert.IsType<RepositoryItemProgressBar>(list.Columns["Progress"].ColumnEdit);
                        Assert.Equal("Done", list.Columns["Progress"].Caption);
                        Assert.Equal(ControlIconList.ImageList, ((RepositoryItemImageComboBox)list.Columns["Kind"].ColumnEdit).SmallImages);
                        Assert.Equal("Status", list.Columns["Status"].Caption);
                        Assert.Equal("Date", list.Columns["Date"].Caption);

                        // The tree list renders through a DataGridView inside it, whose cells hold
                        // the shown texts.
                        DataGridView grid = list.Controls.OfType<DataGridView>().Single();
                        DataGridViewRow first = grid.Rows[0];
                        // Cell 1 shows the node's date formatted with the Date column's format
                        // string; cell 6 shows the first row's status, Final.
                        Assert.Equal(list.Nodes[0].GetValue("Date") is DateTime date ? date.ToString(list.Columns["Date"].Format.FormatString) : null, first.Cells[1].Value);
                        Assert.Equal("Final", first.Cells[6].Value);
                        // Disposing the form releases the panel before the next one is shown.
                        form.Dispose();
                    }
                }
            });
        }
    }
}

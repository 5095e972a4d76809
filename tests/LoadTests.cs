/*
 * Exercises the document log and list panels of a started app. Each test runs its body through
 * Ui.Run and starts an App in a using block, so the app is disposed when the body ends. The tests
 * drive the panels by direct calls, framework actions or raised module events, and read the shown
 * rows back with Ui.Names. Where a change loads asynchronously, the test waits with Ui.WaitFor or
 * Ui.Pump before asserting.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Default;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Default.Types;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.ServerCluster.Common;
using Xunit;

namespace Tests
{
    /// <summary>
    /// loading, reloading and querying the lists
    /// </summary>
    public class LoadTests
    {
        [Fact]
        public void LogPanelsLoadTheUsersItemsWhenFirstPainted()
        {
            Ui.Run(() =>
            {
                using (App app = App.Start())
                {
                    // Both log panels are expected to hold the same four seeded documents in the
                    // same order, without any wait after start.
                    foreach (var list in new[] { app.Form.LogG.TreeList, app.Form.LogP.TreeList })
                    {
                        Assert.Equal(new[] { "Offer.pdf", "Order confirmation.pdf", "Delivery note.pdf", "Invoice.pdf" }, Ui.Names(list));
                        Assert.Equal("Name", list.Columns[DocumentColumns.Name].Caption);
                        // Focus is expected on the first row, so FocusedArgs is set as soon as the
                        // list is painted.
                        Assert.Equal("Offer.pdf", list.FocusedArgs.Item.BinaryFileFriendlyName);
                    }
                }
            });
        }

        [Fact]
        public void ListPanelsShowTheDocumentsOfTheirEntity()
        {
            Ui.Run(() =>
            {
                using (App app = App.Start())
                {
                    // Before any ShowEntity call, the G list already shows two documents.
                    Assert.Equal(new[] { "Offer.pdf", "Order confirmation.pdf" }, Ui.Names(app.Form.ListG.TreeList));
                    app.Form.ListG.ShowEntity(app.Entity(EntityType.SubItem, 3), app.Entity(EntityType.Sale, 1));
                    // The reload is not finished when ShowEntity returns, so the test polls until
                    // the list has one row instead of asserting at once.
                    Ui.WaitFor(() => Ui.Names(app.Form.ListG.TreeList).Length == 1, "the G list");
                    Assert.Equal("Delivery note.pdf", Ui.Names(app.Form.ListG.TreeList)[0]);
                    // With a null second entity the list is expected to end empty; Pump(300) gives
                    // any load time to arrive before emptiness is checked.
                    app.Form.ListG.ShowEntity(app.Entity(EntityType.Sale, 1), null);
                    Ui.Pump(300);
                    Assert.Empty(Ui.Names(app.Form.ListG.TreeList));

                    // P: the request changes while the first one loads
                    app.Form.ListP.ShowEntity(app.Entity(EntityType.Part, 3), app.Entity(EntityType.Hardware, 1));
                    // The second request is issued before the first has loaded; the expected rows
                    // are those of Part 2, so the first request's result must not be what remains
                    // shown.
                    app.Form.ListP.ShowEntity(app.Entity(EntityType.Part, 2), app.Entity(EntityType.Hardware, 1));
                    Ui.WaitFor(() => Ui.Names(app.Form.ListP.TreeList).SequenceEqual(new[] { "Offer.pdf", "Order confirmation.pdf" }), "the P list");
                }
            });
        }

        [Fact]
        public void RefreshActionsAndEventsReloadTheLists()
        {
            Ui.Run(() =>
            {
                using (App app = App.Start())
                {
                    // The same file is added under both item types so each log gains one row; G
                    // uses Refresh and P uses RefreshData, and each list goes from four to five.
                    app.AddDocument(ItemType.OpenOrder, 6, "Contract.pdf");
                    app.AddDocument(ItemType.Binary, 6, "Contract.pdf");
                    Actions.PerformAction<Document, StandardKeys>(Program.LogModuleG, StandardKeys.Refresh, null, null);
                    Actions.PerformAction<Document, StandardKeys>(Program.LogModuleP, StandardKeys.RefreshData, null, null);
                    Assert.Equal(5, Ui.Names(app.Form.LogG.TreeList).Length);
                    Assert.Equal(5, Ui.Names(app.Form.LogP.TreeList).Length);

                    // reconnected: G only once logged in, P always
                    app.AddDocument(ItemType.OpenOrder, 7, "Plan.pdf");
                    app.AddDocument(ItemType.Binary, 7, "Plan.pdf");
                    // A plain Connected status leaves the G log at five; it reaches six only after
                    // FinishedLogin followed by ConnectForm_UpdateCache.
                    ModuleInfoCollection.DefaultModule.RaiseSupportedEvent("Default.EventKeys.ConnectionStatus", null, new ConnectionStatusEventArgs(ConnectionStatus.Connected, null));
                    Ui.Pump();
                    Assert.Equal(5, Ui.Names(app.Form.LogG.TreeList).Length);
                    ModuleInfoCollection.DefaultModule.RaiseSupportedEvent("Default.EventKeys.ConnectionStatus", null, new ConnectionStatusEventArgs(ConnectionStatus.FinishedLogin, new frmProgress()));
                    ModuleInfoCollection.DefaultModule.RaiseSupportedEvent(ModuleLogin.ConnectForm_UpdateCache, null, new ConnectionStatusEventArgs(ConnectionStatus.Connected, null));
                    Ui.Pump();
                    Assert.Equal(6, Ui.Names(app.Form.LogG.TreeList).Length);
                    Assert.Equal(6, Ui.Names(app.Form.LogP.TreeList).Length);

                    // an updated item is now related to the list's entity; lists that show no entity yet pass it by
                    DocumentListPanelG emptyG = new DocumentListPanelG();
                    DocumentListPanelP emptyP = new DocumentListPanelP();
                    // Rows are looked up by a key of the form item type, colon, item id.
                    NewEventArgs<Document> invoiceG = app.Form.LogG.TreeList.FindArgs("OpenOrder:4");
                    NewEventArgs<Document> invoiceP = app.Form.LogP.TreeList.FindArgs("Binary:4");
                    // The relations are stored on the server before the events are raised, so a
                    // reload triggered by the events finds Invoice.pdf related to each list's
                    // entity.
                    app.Server.Insert(new ItemRelation(EntityType.SubItem, 2, ItemType.OpenOrder, 4, ItemDirection.None));
                    app.Server.Insert(new ItemRelation(EntityType.Part, 2, ItemType.Binary, 4, ItemDirection.None));
                    ModuleInfoCollection.DefaultModule.RaiseSupportedEvent(EventKeys.ItemUpdated, null, new ItemUpdatedEventArgs<NewEventArgs<Document>>(new List<NewEventArgs<Document>> { invoiceG }));
                    ModuleInfoCollection.DefaultModule.RaiseSupportedEvent(StandardModule.ITEM_UPDATED, null, new ItemUpdatedEventArgs<NewEventArgs<Document>>(new List<NewEventArgs<Document>> { invoiceP }));
                    Ui.WaitFor(() => Ui.Names(app.Form.ListG.TreeList).Contains("Invoice.pdf") && Ui.Names(app.Form.ListP.TreeList).Contains("Invoice.pdf"), "the lists");
                    emptyG.Dispose();
                    emptyP.Dispose();
                }
            });
        }

        [Fact]
        public void QueryWorkersReloadAllItemsOfTheType()
        {
            Ui.Run(() =>
            {
                using (App app = App.Start())
                {
                    // Each panel flavour has its own QueryWorker class. Run(false) is followed by
                    // asserts with no wait, and each list then holds all four documents of its
                    // type rather than only those of its entity.
                    new global::Library.BasePanels.Components.QueryWorker<Document>(app.Form.ListG, DocumentColumns.Documents(ItemType.OpenOrder), ItemType.OpenOrder).Run(false);
                    new PELDEBEX.Library.BasePanels.QueryWorker<Document>(app.Form.ListP, DocumentColumns.Documents(ItemType.Binary), ItemType.Binary).Run(false);
                    Assert.Equal(4, Ui.Names(app.Form.ListG.TreeList).Length);
                    Assert.Equal(4, Ui.Names(app.Form.ListP.TreeList).Length);
                }
            });
        }
    }
}

/*
 * Checks edge cases of the panels and helpers: a failing server, duplicate and filtered rows, the
 * routing of actions and events, and text formatting. DownServer serves as either a document store
 * or a relation store and fails on every call, so it can replace either store passed to a worker.
 * FilteringLogG switches filtering on for a log panel. Most tests start an App inside Ui.Run,
 * while the formatting test calls static helpers directly.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Example;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Default.Types;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Library.ClientLibrary;
using PELDEBEX.Library.CommonLibrary;
using PELDEBEX.ServerCluster.Common;
using Xunit;

namespace Tests
{
    /// <summary>
    /// the rules, branches and error paths the panels rest on
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// a server that is down
        /// </summary>
        private class DownServer : IBaseDB<Document>, IItemRelationDB
        {
            /// <summary>
            /// Each member throws the same message, so tests can match "server down" in reported
            /// errors.
            /// </summary>
            public IList<Document> ReadAll(int userId, DateTime fromTimestamp)
            {
                throw new InvalidOperationException("server down");
            }

            public bool Contains(EntityType leftType, int leftId, ItemType rightType, int rightId, ItemDirection direction)
            {
                throw new InvalidOperationException("server down");
            }

            public void Insert(ItemRelation relation)
            {
                throw new InvalidOperationException("server down");
            }

            public void Delete(ItemRelation relation)
            {
                throw new InvalidOperationException("server down");
            }

            public IList<ItemRelation> ListAll(ItemType itemType, int itemId)
            {
                throw new InvalidOperationException("server down");
            }
        }

        private class FilteringLogG : DocumentLogPanelG
        {
            /// <summary>
            /// Returning true lets this log hide rows that its host filters out.
            /// </summary>
            public override bool IsFilteringAllowed()
            {
                return true;
            }
        }

        [Fact]
        public void FailedWorkIsReportedThenCompletedUnsuccessfullyOnTheCallersThread()
        {
            Ui.Run(() =>
            {
                using (App app = App.Start())
                {
                    List<string> events = new List<string>();
                    // Captured so the handlers can record whether each event arrives on the
                    // calling thread.
                    Thread ui = Thread.CurrentThread;
                    var worker = new PELDEBEX.Library.BasePanels.QueryWorker<Document>(app.Form.ListP, new DownServer(), ItemType.Binary);
                    worker.WorkerException += (sender, ex) => events.Add(ex.Message + (Thread.CurrentThread == ui));
                    worker.WorkerCompleted += (sender, ok, ret) => events.Add(ok.ToString() + (Thread.CurrentThread == ui));
                    // Run(true) fails synchronously, then BeginRun fails in the background. Each
                    // run yields an exception event followed by a completion with false, four
                    // events in all, and every one of them is expected on the UI thread.
                    worker.Run(true);
                    worker.BeginRun(true, false, false, null);
                    Ui.WaitFor(() => events.Count == 4, "the background run");
                    Assert.Equal(new[] { "server downTrue", "FalseTrue", "server downTrue", "FalseTrue" }, events);
                    // After both failed runs, the list keeps the two rows it had before.
                    Assert.Equal(2, Ui.Names(app.Form.ListP.TreeList).Length);
                }
            });
        }

        [Fact]
        public void AssociatingWhileTheServerIsDownWarnsAndStoresNothing()
        {
            Ui.Run(() =>
            {
                using (App app = App.Start())
                using (Dialogs dialogs = new Dialogs(DialogResult.Yes, DialogResult.OK))
                {
                    List<string> updates = new List<string>();
                    // Records every ITEM_UPDATED key, so an empty list proves that the failed
                    // association raised no update.
                    SupportedEventHandler handler = (key, sender, e) => { updates.Add(key); return null; };
                    ModuleInfoCollection.DefaultModule.AddSupportedEvent(StandardModule.ITEM_UPDATED, handler);
                    var list = app.Form.LogP.TreeList;
                    var args = new AssociateEventArgs<Document>(Program.ListModuleP, new[] { list.FindArgs("Binary:4") }, EntityType.Part, app.Entity(EntityType.Part, 2), EntityType.Hardware, app.Entity(EntityType.Hardware, 1));
                    // DownServer is passed first and app.Server second, so the worker fails on the
                    // DownServer call before anything is stored.
                    new PELDEBEX.Library.BasePanels.AssociateWorker<Document>(list, new DownServer(), app.Server, ItemType.Binary).Run(args);
                    Assert.Equal("Cannot read the links.", dialogs.Texts[1]);
                    Assert.Empty(updates);
                    ModuleInfoCollection.DefaultModule.RemoveSupportedEvent(StandardModule.ITEM_UPDATED, handler);
                }
            });
        }

        [Fact]
        public void ListsKeepOneRowPerItemAndHideWhatTheirHostFilters()
        {
            Ui.Run(() =>
            {
                using (App app = App.Start())
                {
                    var list = app.Form.LogG.TreeList;
                    // Item OpenOrder 4 is already shown as Invoice.pdf. Adding it again renames
                    // that row in place, while the unknown id 9 is appended, giving five names.
                    list.AddArgs(new NewEventArgs<Document>(new Document(ItemType.OpenOrder, 4, "Invoice 2.pdf", DateTime.Now), Program.LoginUserId, true));
                    list.AddArgs(new NewEventArgs<Document>(new Document(ItemType.OpenOrder, 9, "Unknown.pdf", DateTime.Now), Program.LoginUserId, false));
                    Assert.Equal(new[] { "Offer.pdf", "Order confirmation.pdf", "Delivery note.pdf", "Invoice 2.pdf", "Unknown.pdf" }, Ui.Names(list));

                    FilteringLogG filtering = new FilteringLogG();
                    app.Form.Controls.Add(filtering);
                    // The filtering log first loads four rows. After the Unknown row is added it
                    // holds five nodes, but Ui.Names reports only four, so the new row exists but
                    // is hidden.
                    Ui.WaitFor(() => filtering.TreeList.Nodes.Count == 4, "the filtering log");
                    filtering.TreeList.AddArgs(new NewEventArgs<Document>(new Document(ItemType.OpenOrder, 9, "Unknown.pdf", DateTime.Now), Program.LoginUserId, false));
                    Assert.Equal(5, filtering.TreeList.Nodes.Count);
                    Assert.Equal(4, Ui.Names(filtering.TreeList).Length);
                }
            });
        }

        [Fact]
        public void ActionsAndEventsReachOnlyTheirReceivers()
        {
            Ui.Run(() =>
            {
                using (App app = App.Start())
                {
                    NewEventArgs<Document> quote = app.AddDocument(ItemType.OpenOrder, 9, "Quote.pdf");
                    // The first call uses object instead of Document as its type argument, and the
                    // second names a module that does not exist. Neither call adds a row and
                    // neither throws, so the log stays at four.
                    Actions.PerformAction<object, StandardKeys>(Program.LogModuleG, StandardKeys.Created, null, quote);
                    Actions.PerformAction<Document, StandardKeys>("No.Such.Module", StandardKeys.Created, null, quote);
                    Assert.Equal(4, Ui.Names(app.Form.LogG.TreeList).Length);

                    // a disposed panel hears nothing more and leaves its module
                    DocumentListPanelG gone = new DocumentListPanelG();
                    // ListG is disposed too, and afterwards its module is expected to have no
                    // PrimaryModule. The FinishedLogin event still reloads the G log, which picks
                    // up Quote.pdf and shows five rows.
                    gone.Dispose();
                    app.Form.ListG.Dispose();
                    ModuleInfoCollection.DefaultModule.RaiseSupportedEvent("Default.EventKeys.ConnectionStatus", null, new ConnectionStatusEventArgs(ConnectionStatus.FinishedLogin, null));
                    Ui.Pump();
                    Assert.Null(ModuleInfoCollection.InstanceOf()[Program.ListModuleG].PrimaryModule);
                    Assert.Equal(5, Ui.Names(app.Form.LogG.TreeList).Length);
                }
            });
        }

        [Fact]
        public void SubjectsAndEntityNamesAreShownShortAndInTheCurrentLanguage()
        {
            // Surrounding spaces are trimmed and the inner newline becomes a space. A subject of
            // 80 characters is cut to 57 plus three dots, 60 characters in all.
            Assert.Equal("Offer for the new rack", Format.FormatSubject("  Offer for\nthe new rack "));
            Assert.Equal(new string('x', 57) + "...", Format.FormatSubject(new string('x', 80)));
            // Names come from an enum value or from a string; the flag pairs shown give
            // "sub-item", "Hardware" and "Parts".
            Assert.Equal("sub-item", Entity.GetCurrentEntityName(EntityType.SubItem, true, false));
            Assert.Equal("Hardware", EntityType.Hardware.GetEntityName(true, true));
            Assert.Equal("Parts", "Part".GetEntityName(false, false));
        }
    }
}

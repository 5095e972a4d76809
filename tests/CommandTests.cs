/*
 * UI tests of the example application's document panels, each wrapped in Ui.Run with an App
 * started by App.Start and driven through the Ui helpers. They cover command items following the
 * selection, switching the language of captions, hints and columns, opening selected documents in
 * the view module, removing after a confirmation dialog, copying to the clipboard, and marking
 * selected items read. Two private subclasses of the G and P logs call the remaining command
 * helpers and keep the bar items they return, so tests can click them and read their state.
 * Several tests read app.Server's tables or unread marks back to confirm what the panels sent, and
 * one briefly swaps ServerProvider.Server for an empty ServerStub.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using Example;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Default;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.BasePanels;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;
using ServerStandIn;
using Xunit;

namespace Tests
{
    /// <summary>
    /// commands, language, open, remove, copy and mark read
    /// </summary>
    public class CommandTests
    {
        /// <summary>
        /// the G log with the other command helpers
        /// </summary>
        private class CommandLogG : DocumentLogPanelG
        {
            /// <summary>
            /// Records the name of each command action as it runs, in order, so a test can assert
            /// exactly which actions fired and how often.
            /// </summary>
            public readonly List<string> Ran = new List<string>();
            public readonly BarEditItem Filter;
            public readonly BarEditItem Show;
            public readonly BarEditItem Sort;

            public CommandLogG()
            {
                // The action adds "filter" to Ran; the first test sets EditValue to "Team" and
                // expects Ran to hold just that one entry.
                Filter = AddCommandItem(new[] { "Mine", "Team" }, "Filter", "Filter.Hint", 3, true, true, "Mine", () => Ran.Add("filter"), null);
                // Show and Sort get no actions; the first test only checks that their captions
                // reach the tree list's context menu.
                Show = AddCommandCheckedListBox("Show", "Show.Hint", 3, true, false);
                Sort = AddCommandListBox("Sort", "Sort.Hint", 3, true, false);
            }
        }

        /// <summary>
        /// the P log with the other command helpers
        /// </summary>
        private class CommandLogP : DocumentLogPanelP
        {
            public readonly List<string> Ran = new List<string>();
            public readonly BarButtonItem Flag;
            public readonly BarEditItem Filter;
            public readonly BarSubItem View;
            public readonly BarCheckItem[] Views;

            public CommandLogP(bool multiSelect)
            {
                // Flag is checked against CanExecuteIfOneSelected: the first test expects it off
                // with two documents selected and on with one.
                Flag = AddCommandCheckButton("Flag", "Flag.Hint", 3, true, false, () => Ran.Add("flag"), CanExecuteIfOneSelected, false, AccessRight.CreateItem);
                Filter = AddCommandCheckedComboBoxList(new[] { "Mine", "Team" }, "Filter", "Filter.Hint", 3, true, false, "Mine", () => Ran.Add("filter"), CanExecuteIfSelected);
                AddCommandCheckedComboBox("Show", "Show.Hint", 3, true, false);
                AddCommandComboBox("Sort", "Sort.Hint", 3, true, false);
                // The list view is built with true as its last argument and cards with false. In
                // the multi-select log one click on Cards leaves both checked, which shows that
                // List starts checked.
                CommandInfo[] views = { new CommandInfo("List", "List.Hint", 3, true, false, (b, r) => Ran.Add("list"), CanExecuteIfSelected, true), new CommandInfo("Cards", "Cards.Hint", 3, true, false, (b, r) => Ran.Add("cards"), CanExecuteIfSelected, false) };
                View = AddCommandCheckItemList(new CommandInfo("View", "View.Hint", 3, true, false, (b, r) => Ran.Add("view"), CanExecuteIfSelected), views, multiSelect);
                // Finds each view's bar item by matching its caption against CaptionId among
                // View's links, so Views keeps the order list, cards; First throws if a caption is
                // missing.
                Views = views.Select(v => (BarCheckItem)View.LinksPersistInfo.First(l => l.Item.Caption == v.CaptionId).Item).ToArray();
            }
        }

        /// <summary>
        /// Hosts the panel docked in a shown 900x400 form so it is laid out and loads its list; the
        /// tests dispose these forms themselves through FindForm.
        /// </summary>
        private static T Show<T>(T panel) where T : Control
        {
            Form form = new Form { Size = new System.Drawing.Size(900, 400) };
            panel.Dock = DockStyle.Fill;
            form.Controls.Add(panel);
            form.Show();
            return panel;
        }

        [Fact]
        public void CommandButtonsRunTheirActionsAndFollowTheSelection()
        {
            Ui.Run(() =>
            {
                using (App app = App.Start())
                {
                    CommandLogG logG = Show(new CommandLogG());
                    // Waits until the four document names are in the list before using the panel;
                    // the text names what was awaited.
                    Ui.WaitFor(() => Ui.Names(logG.TreeList).Length == 4, "the G log");
                    // Only context menu entries tagged with a BarItem are compared; Distinct
                    // collapses a caption that appears in more than one entry.
                    Assert.Equal(new[] { "Open", "Remove", "Copy", "Filter", "Show", "Sort" }, logG.TreeList.ContextMenuStrip.Items.Cast<ToolStripItem>().Where(i => i.Tag is BarItem).Select(i => ((BarItem)i.Tag).Caption).Distinct());
                    Assert.True(Ui.Button(logG, "Open").Enabled);
                    // Pumping after clearing the selection lets the panel recheck its commands, so
                    // Open is then disabled.
                    logG.TreeList.Selection.Clear();
                    Ui.Pump();
                    Assert.False(Ui.Button(logG, "Open").Enabled);
                    logG.Filter.EditValue = "Team";
                    Assert.Equal(new[] { "filter" }, logG.Ran);

                    CommandLogP logP = Show(new CommandLogP(false));
                    Ui.WaitFor(() => Ui.Names(logP.TreeList).Length == 4, "the P log");
                    Ui.Select(logP.TreeList, "Offer.pdf", "Invoice.pdf");
                    // With two documents selected, Flag's one-selection rule turns it off while
                    // Filter, which needs any selection, stays on.
                    Assert.False(logP.Flag.Enabled);
                    Assert.True(logP.Filter.Enabled);
                    Ui.Select(logP.TreeList, "Offer.pdf");
                    Assert.True(logP.Flag.Enabled);
                    logP.Flag.PerformClick();
                    // A check button stays down after its click.
                    Assert.True(logP.Flag.Down);

                    // one view stays checked
                    logP.Views[1].PerformClick();
                    // In single-select mode two clicks on Cards leave Cards checked and List
                    // unchecked, and only one "cards" is recorded for the two clicks, so the
                    // second click neither unchecks it nor runs its action again.
                    logP.Views[1].PerformClick();
                    Assert.Equal(new[] { false, true }, logP.Views.Select(v => v.Checked));
                    Assert.Equal(new[] { "flag", "cards" }, logP.Ran);

                    // no right to delete: Remove is off although items are selected
                    Assert.True(Ui.Button(logP, "Remove").Enabled);
                    // A fresh ServerStub has no grants, so the delete-right check fails;
                    // reselecting Invoice.pdf makes the panel recheck and turn Remove off.
                    ServerProvider.Server = new ServerStub();
                    Ui.Select(logP.TreeList, "Invoice.pdf");
                    Assert.False(Ui.Button(logP, "Remove").Enabled);
                    // Restores the populated server so the rest of the test and the app's disposal
                    // use app.Server again.
                    ServerProvider.Server = app.Server;

                    CommandLogP multi = Show(new CommandLogP(true));
                    multi.Views[1].PerformClick();
                    // With multiSelect true, checking Cards adds it without unchecking List,
                    // giving true, true.
                    Assert.Equal(new[] { true, true }, multi.Views.Select(v => v.Checked));
                    // Disposes the three forms created by Show.
                    logG.FindForm().Dispose();
                    logP.FindForm().Dispose();
                    multi.FindForm().Dispose();
                }
            });
        }

        [Fact]
        public void ChangingTheLanguageRereadsCaptionsHintsAndColumns()
        {
            Ui.Run(() =>
            {
                using (App app = App.Start())
                {
                    // Setting the language and pumping lets all four panels reread their texts;
                    // Remove is found by its Vietnamese caption and its hint and the Name column
                    // caption are compared.
                    LanguageService.Language = "vi";
                    Ui.Pump();
                    foreach (Control panel in new Control[] { app.Form.LogG, app.Form.ListG, app.Form.LogP, app.Form.ListP })
                    {
                        Assert.Equal("Xóa các tài liệu đã chọn", Ui.Button(panel, "Xóa").ToolTipText);
                        Assert.Equal("Tên", Ui.List(panel).Columns[DocumentColumns.Name].Caption);
                    }
                    // The test expects a key without a Vietnamese text to give the English one,
                    // and an unknown key to come back unchanged.
                    Assert.Equal("Error", LanguageService.GetString("Caption.Error"));
                    Assert.Equal("No.Such.Key", LanguageService.GetString("No.Such.Key"));
                    // Switches back to the default language so later tests see English, and checks
                    // that the P log's Name column rereads to "Name".
                    LanguageService.Language = LanguageService.DefaultLanguage;
                    Assert.Equal("Name", app.Form.LogP.TreeList.Columns[DocumentColumns.Name].Caption);
                }
            });
        }

        [Fact]
        public void OpenSendsTheSelectedItemsToTheViewModule()
        {
            Ui.Run(() =>
            {
                using (App app = App.Start())
                {
                    Ui.Select(app.Form.LogG.TreeList, "Offer.pdf", "Invoice.pdf");
                    Ui.Click(app.Form.LogG, "Open");
                    // Opened keeps the order of the selection.
                    Assert.Equal(new[] { "Offer.pdf", "Invoice.pdf" }, app.Form.View.Opened.Select(d => d.BinaryFileFriendlyName));

                    // no view: one is created; Enter opens, but not without a selection
                    app.Form.View.Dispose();
                    app.Form.LogP.TreeList.Selection.Clear();
                    Ui.Pump();
                    Ui.Raise(app.Form.LogP.TreeList, "OnKeyDown", new KeyEventArgs(Keys.Enter));
                    Assert.Null(ModuleInfoCollection.InstanceOf()[Program.ViewModule].PrimaryModule);
                    Ui.Select(app.Form.LogP.TreeList, "Delivery note.pdf", "Invoice.pdf");
                    Ui.Raise(app.Form.LogP.TreeList, "OnKeyDown", new KeyEventArgs(Keys.Enter));
                    // With two documents selected, Enter creates a new ViewPanel as the module's
                    // primary module and opens both in selection order.
                    ViewPanel view = (ViewPanel)ModuleInfoCollection.InstanceOf()[Program.ViewModule].PrimaryModule;
                    Assert.Equal(new[] { "Delivery note.pdf", "Invoice.pdf" }, view.Opened.Select(d => d.BinaryFileFriendlyName));
                    view.Dispose();
                }
            });
        }

        [Fact]
        public void RemoveDeletesTheItemsOnTheServerOnceConfirmed()
        {
            Ui.Run(() =>
            {
                // The queued answers No, Yes, No, Yes are used in order by the confirmation
                // dialogs, and their texts are collected.
                using (App app = App.Start())
                using (Dialogs dialogs = new Dialogs(DialogResult.No, DialogResult.Yes, DialogResult.No, DialogResult.Yes))
                {
                    var logG = app.Form.LogG.TreeList;
                    Ui.Select(logG, "Offer.pdf");
                    Ui.Click(app.Form.LogG, "Remove");
                    // Removing the single Offer.pdf shows no dialog; the list still drops it,
                    // since the count after the next step is 3 of 4.
                    Assert.Empty(dialogs.Texts);
                    Ui.Select(logG, "Order confirmation.pdf", "Invoice.pdf");
                    Ui.Raise(logG, "OnKeyDown", new KeyEventArgs(Keys.Delete));
                    // The first Delete takes the answer No, so both selected documents stay.
                    Assert.Equal(3, Ui.Names(logG).Length);
                    Ui.Raise(logG, "OnKeyDown", new KeyEventArgs(Keys.Delete));
                    // The second Delete takes Yes and removes both, leaving only Delivery
                    // note.pdf.
                    Assert.Equal(new[] { "Delivery note.pdf" }, Ui.Names(logG));
                    // Reads the G log's documents back from the server to show that the removal
                    // reached it, not only the list.
                    Assert.Single(DocumentColumns.Documents(ItemType.OpenOrder).ReadAll(Program.LoginUserId, Constants.SqlMinimumDateTime));

                    Ui.Select(app.Form.LogP.TreeList, "Offer.pdf", "Invoice.pdf");
                    Ui.Click(app.Form.LogP, "Remove");
                    // The third answer is No, so all four P log documents remain.
                    Assert.Equal(4, Ui.Names(app.Form.LogP.TreeList).Length);
                    Ui.Click(app.Form.LogP, "Remove");
                    // The fourth answer is Yes, so the two selected documents go, and the server's
                    // Binary table is checked for the remaining two.
                    Assert.Equal(new[] { "Order confirmation.pdf", "Delivery note.pdf" }, Ui.Names(app.Form.LogP.TreeList));
                    Assert.Equal(2, DocumentColumns.Documents(ItemType.Binary).ReadAll(Program.LoginUserId, Constants.SqlMinimumDateTime).Count);
                    // Two confirmations per log: each log's single No and Yes.
                    Assert.Equal(4, dialogs.Texts.Count);
                }
            });
        }

        [Fact]
        public void CopyPutsTheSelectedItemsOnTheClipboard()
        {
            Ui.Run(() =>
            {
                using (App app = App.Start())
                {
                    foreach (var panel in new[] { (Control)app.Form.LogG, app.Form.LogP })
                    {
                        var list = Ui.List(panel);
                        Ui.Select(list, "Offer.pdf", "Invoice.pdf");
                        Ui.Click(panel, "Copy");
                        // Copy puts a DragItem of Document on the clipboard; its Args hold the
                        // selected documents in selection order.
                        DragItem<Document> copied = (DragItem<Document>)Clipboard.GetDataObject().GetData(typeof(DragItem<Document>));
                        Assert.Equal(new[] { "Offer.pdf", "Invoice.pdf" }, copied.Args.Select(a => a.Item.BinaryFileFriendlyName));
                        list.Selection.Clear();
                        Ui.Pump();
                        // Once the selection is cleared and messages are pumped, Copy is disabled.
                        Assert.False(Ui.Button(panel, "Copy").Enabled);
                    }
                }
            });
        }

        [Fact]
        public void SelectedUnreadItemsAreMarkedRead()
        {
            Ui.Run(() =>
            {
                using (App app = App.Start())
                {
                    List<UnreadCountEventArgs> counts = new List<UnreadCountEventArgs>();
                    // Collects every unread-count event sent through the default module; the
                    // handler is removed at the end so it does not outlive the test.
                    SupportedEventHandler handler = (key, sender, e) => { counts.Add((UnreadCountEventArgs)e); return null; };
                    ModuleInfoCollection.DefaultModule.AddSupportedEvent(EventKeys.UnreadCount, handler);
                    foreach (var list in new[] { app.Form.LogG.TreeList, app.Form.LogP.TreeList })
                    {
                        Ui.Select(list, "Offer.pdf");
                        // Selecting Offer.pdf alone is expected to raise no count.
                        Assert.Empty(counts);
                        Ui.Select(list, "Order confirmation.pdf", "Delivery note.pdf");
                        // The item type is taken from the focused item so the same server check
                        // works for both logs.
                        ItemType itemType = list.FocusedArgs.Item.ItemType;
                        // Selecting the two documents marks items 2 and 3 read on the server for
                        // the login user.
                        Assert.False(app.Server.IsNew(itemType, 2, Program.LoginUserId) || app.Server.IsNew(itemType, 3, Program.LoginUserId));
                        Assert.False((bool)list.Nodes[1].GetValue(DocumentColumns.Unread));
                        // Exactly one count event is expected, with count 0.
                        Assert.Equal(0, counts.Single().Count);
                        // Cleared so the next list is checked against its own event only.
                        counts.Clear();
                    }
                    ModuleInfoCollection.DefaultModule.RemoveSupportedEvent(EventKeys.UnreadCount, handler);
                }
            });
        }
    }
}

/*
 * Drives the example main form's drag-and-drop, copy and preview behaviour on the shared UI
 * thread. Each test starts a fresh App and feeds drag events and data objects straight into the
 * panels' protected handlers through Ui.Raise. It then checks the server's item links through
 * Related and the visible list names through Ui.Names. Dialogs answers the confirmation boxes in
 * queue order, so the number and order of answers in each test must match the boxes the code under
 * test opens.
 */
using System.Linq;
using System.Windows.Forms;
using Example;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.DragDrop;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Client.Global;
using PELDEBEX.ServerCluster.Common;
using Xunit;

namespace Tests
{
    /// <summary>
    /// preview, associate by drop, move by drag, drag over, drag source
    /// </summary>
    public class DragDropTests
    {
        /// <summary>
        /// Builds a drop as the framework would receive it: the payload is stored under its own
        /// runtime type, so a handler asking for typeof(DragItem&lt;Document&gt;) or
        /// typeof(NewEventArgs&lt;Document&gt;) finds it. Key state 4 is the Shift bit, passed when
        /// move is true; the position is 0,0 and the allowed effects are All.
        /// </summary>
        private static void Drop(Control target, object data, bool move)
        {
            DataObject dataObject = new DataObject();
            dataObject.SetData(data.GetType(), data);
            Ui.Raise(target, "OnDragDrop", new DragEventArgs(dataObject, move ? 4 : 0, 0, 0, DragDropEffects.All, DragDropEffects.Copy));
        }

        /// <summary>
        /// True when the server holds a link between the entity and the item, looked up with
        /// ItemDirection.None.
        /// </summary>
        private static bool Related(App app, EntityType entityType, int entityId, ItemType itemType, int itemId)
        {
            return app.Server.Contains(entityType, entityId, itemType, itemId, ItemDirection.None);
        }

        [Fact]
        public void FocusedRowsArePreviewedAndClearedInThePreviewModule()
        {
            Ui.Run(() =>
            {
                using (App app = App.Start())
                {
                    // Selecting a G log row makes the preview download its document
                    // asynchronously, so WaitFor polls for up to ten seconds instead of asserting
                    // at once.
                    Ui.Select(app.Form.LogG.TreeList, "Invoice.pdf");
                    Ui.WaitFor(() => app.Form.Preview.Current != null && app.Form.Preview.Current.BinaryFileFriendlyName == "Invoice.pdf", "the download");
                    Assert.Equal(ItemType.OpenOrder, app.Form.Preview.Current.ItemType);
                    // After the focus is cleared, the PreviewPanelCreated event is raised through
                    // the default module and messages are pumped before the preview is expected to
                    // be empty.
                    app.Form.LogG.TreeList.FocusedNode = null;
                    ModuleInfoCollection.DefaultModule.RaiseSupportedEvent("Main.PreviewPanel.EventKeys.PreviewPanelCreated", null, null);
                    Ui.Pump();
                    Assert.Null(app.Form.Preview.Current);

                    // The P log previews its rows as Binary items; one Pump after clearing its
                    // focus is enough here for the preview to empty.
                    Ui.Select(app.Form.LogP.TreeList, "Delivery note.pdf");
                    Assert.Equal(ItemType.Binary, app.Form.Preview.Current.ItemType);
                    app.Form.LogP.TreeList.FocusedNode = null;
                    Ui.Pump();
                    Assert.Null(app.Form.Preview.Current);

                    // the P list shows its own preview below it, until it is turned off
                    PreviewPanel inner = app.Form.ListP.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<PreviewPanel>()).Single();
                    Ui.Select(app.Form.ListP.TreeList, "Order confirmation.pdf");
                    Assert.Equal("Order confirmation.pdf", inner.Current.BinaryFileFriendlyName);
                    Assert.True(inner.Parent.Visible);
                    // With ShowPreview off, the next selection hides the inner preview's parent
                    // instead of showing it.
                    app.Form.ListP.Config.ShowPreview = false;
                    Ui.Select(app.Form.ListP.TreeList, "Offer.pdf");
                    Assert.False(inner.Parent.Visible);
                }
            });
        }

        [Fact]
        public void ItemsDroppedOnAListAreRelatedToItsEntityOnceConfirmed()
        {
            Ui.Run(() =>
            {
                // The five queued answers go to the boxes in the order they open: the first, No,
                // refuses the first drop, which is why sub-item 2 stays unlinked, and the fourth,
                // OK, closes the notice read through Texts[3].
                using (App app = App.Start())
                using (Dialogs dialogs = new Dialogs(DialogResult.No, DialogResult.Yes, DialogResult.Yes, DialogResult.OK, DialogResult.Yes))
                {
                    // FindArgs looks a row up by a key of the form ItemType:Id, here open order 4
                    // of the G log.
                    NewEventArgs<Document> invoiceG = app.Form.LogG.TreeList.FindArgs("OpenOrder:4");
                    Drop(app.Form.ListG, invoiceG, false);
                    Assert.False(Related(app, EntityType.SubItem, 2, ItemType.OpenOrder, 4));

                    // parent is a sub-item: related to both
                    app.Form.ListG.ShowEntity(app.Entity(EntityType.SubItem, 3), app.Entity(EntityType.SubItem, 2));
                    Ui.Pump();
                    // The same bare NewEventArgs dropped again, now that the list shows sub-item 3
                    // under sub-item 2, is linked to both entities once confirmed.
                    Drop(app.Form.ListG, invoiceG, false);
                    // The list refreshes asynchronously, so the test waits for two visible rows
                    // before checking links and names.
                    Ui.WaitFor(() => Ui.Names(app.Form.ListG.TreeList).Length == 2, "the G list");
                    Assert.True(Related(app, EntityType.SubItem, 2, ItemType.OpenOrder, 4) && Related(app, EntityType.SubItem, 3, ItemType.OpenOrder, 4));
                    Assert.Equal(new[] { "Delivery note.pdf", "Invoice.pdf" }, Ui.Names(app.Form.ListG.TreeList));
                    // Wrapping the already-linked item in a DragItem from the G log module
                    // produces a notice instead of a new link.
                    Drop(app.Form.ListG, new DragItem<Document>(Program.LogModuleG, new[] { invoiceG }), false);
                    Assert.Contains("linked to the sub-item 'Maintenance' already", dialogs.Texts[3]);

                    // P: a drag item dropped on the list, parent is a part
                    app.Form.ListP.ShowEntity(app.Entity(EntityType.Part, 3), app.Entity(EntityType.Part, 2));
                    Ui.Pump();
                    NewEventArgs<Document> invoiceP = app.Form.LogP.TreeList.FindArgs("Binary:4");
                    // Dropped on the inner tree list rather than the panel, the drag item still
                    // reaches the P list's drop handling.
                    Drop(app.Form.ListP.TreeList, new DragItem<Document>(Program.LogModuleP, new[] { invoiceP }), false);
                    Ui.WaitFor(() => Ui.Names(app.Form.ListP.TreeList).Length == 2, "the P list");
                    Assert.True(Related(app, EntityType.Part, 2, ItemType.Binary, 4) && Related(app, EntityType.Part, 3, ItemType.Binary, 4));
                    Assert.Equal(new[] { "Delivery note.pdf", "Invoice.pdf" }, Ui.Names(app.Form.ListP.TreeList));
                    // Exactly five boxes opened over the test, one per queued answer.
                    Assert.Equal(5, dialogs.Texts.Count);
                }
            });
        }

        [Fact]
        public void ItemsMovedToAListLeaveTheEntityTheyCameFrom()
        {
            Ui.Run(() =>
            {
                using (App app = App.Start())
                using (Dialogs dialogs = new Dialogs(DialogResult.No, DialogResult.Yes, DialogResult.OK, DialogResult.Yes))
                {
                    // A Copy-type drag item from sub-item 3 holding open order 3, which is already
                    // linked there.
                    DragItem<Document> noteG = new DragItem<Document>(Program.ListModuleG, new[] { app.Form.LogG.TreeList.FindArgs("OpenOrder:3") }, app.Entity(EntityType.SubItem, 3).Entity, CopyType.Copy);
                    // Shift drop; the first answer is No, so open order 3 stays on sub-item 3.
                    Drop(app.Form.ListG, noteG, true);
                    Assert.True(Related(app, EntityType.SubItem, 3, ItemType.OpenOrder, 3));
                    // The second drop is confirmed: the item leaves sub-item 3 and is linked to
                    // sub-item 2 and to sale 1.
                    Drop(app.Form.ListG, noteG, true);
                    Assert.False(Related(app, EntityType.SubItem, 3, ItemType.OpenOrder, 3));
                    Assert.True(Related(app, EntityType.SubItem, 2, ItemType.OpenOrder, 3) && Related(app, EntityType.Sale, 1, ItemType.OpenOrder, 3));
                    Assert.Contains("Delivery note.pdf", Ui.Names(app.Form.ListG.TreeList));
                    // A third drop finds the item already on the shown entity and only reports it,
                    // in the third box.
                    Drop(app.Form.ListG, noteG, true);
                    Assert.Contains("is linked to the sub-item 'Installation' already", dialogs.Texts[2]);

                    // The P drag item carries DragDropAction.Move instead of a CopyType; one
                    // confirmed drop moves binary 3 from part 3 to part 2 and hardware 1.
                    DragItem<Document> noteP = new DragItem<Document>(Program.ListModuleP, new[] { app.Form.LogP.TreeList.FindArgs("Binary:3") }, app.Entity(EntityType.Part, 3).Entity, DragDropAction.Move);
                    Drop(app.Form.ListP.TreeList, noteP, true);
                    Assert.False(Related(app, EntityType.Part, 3, ItemType.Binary, 3));
                    Assert.True(Related(app, EntityType.Part, 2, ItemType.Binary, 3) && Related(app, EntityType.Hardware, 1, ItemType.Binary, 3));
                    Assert.Contains("Delivery note.pdf", Ui.Names(app.Form.ListP.TreeList));
                }
            });
        }

        [Fact]
        public void DraggingOverThePListNeedsTheRightToCreateItems()
        {
            Ui.Run(() =>
            {
                using (App app = App.Start())
                {
                    DataObject data = new DataObject();
                    data.SetData(typeof(NewEventArgs<Document>), app.Form.LogP.TreeList.FindArgs("Binary:4"));
                    // The effect starts at None, so a Copy afterwards can only come from the
                    // drag-over handler.
                    DragEventArgs over = new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
                    Ui.Raise(app.Form.ListP.TreeList, "OnDragOver", over);
                    Assert.Equal(DragDropEffects.Copy, over.Effect);

                    DataObject text = new DataObject(DataFormats.Text, "Offer.pdf");
                    // Plain text is no droppable item: GetDropEffect gives None for it.
                    Assert.Equal(DragDropEffects.None, PELDEBEX.Client.DragDrop.Facade.GetDropEffect(app.Form.ListP, new DragEventArgs(text, 0, 0, 0, DragDropEffects.All, DragDropEffects.None), null));

                    // Logged in as the other user, the same drag-over now yields None, since that
                    // user lacks the right to create items.
                    Global.LoginUserId = Program.OtherUserId;
                    Ui.Raise(app.Form.ListP.TreeList, "OnDragOver", over);
                    Assert.Equal(DragDropEffects.None, over.Effect);

                    // the P panel itself, off its rows, is no way around the check
                    using (Dialogs dialogs = new Dialogs(DialogResult.Yes))
                    {
                        // Over the panel itself the effect is None as well, and a drop there opens
                        // no box and links nothing, even with a Yes queued.
                        DragEventArgs overPanel = new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
                        Ui.Raise(app.Form.ListP, "OnDragOver", overPanel);
                        Assert.Equal(DragDropEffects.None, overPanel.Effect);
                        Drop(app.Form.ListP, new DragItem<Document>(Program.LogModuleP, new[] { app.Form.LogP.TreeList.FindArgs("Binary:4") }), false);
                        Ui.Pump();
                        Assert.Empty(dialogs.Texts);
                        Assert.False(Related(app, EntityType.Part, 2, ItemType.Binary, 4));
                    }
                    // Global is static and shared by the tests that follow, so the login user is
                    // set back.
                    Global.LoginUserId = Program.LoginUserId;
                }
            });
        }

        [Fact]
        public void CopiedListItemsCarryTheirEntityAndCopyType()
        {
            Ui.Run(() =>
            {
                using (App app = App.Start())
                {
                    foreach (var list in new Control[] { app.Form.ListG, app.Form.ListP })
                    {
                        // Ui.List reaches each panel's tree list through ITreeListHost; two rows
                        // are selected before Copy is clicked.
                        Ui.Select(Ui.List(list), "Offer.pdf", "Order confirmation.pdf");
                        Ui.Click(list, "Copy");
                        // The Copy button puts a DragItem on the clipboard under its own type.
                        DragItem<Document> copied = (DragItem<Document>)Clipboard.GetDataObject().GetData(typeof(DragItem<Document>));
                        Assert.Equal(new[] { "Offer.pdf", "Order confirmation.pdf" }, copied.Args.Select(a => a.Item.BinaryFileFriendlyName));
                        Assert.Equal(2, copied.FromEntity.Id);
                        Assert.Equal(CopyType.Copy, copied.CopyType);
                    }
                    // After the loop the clipboard holds the P list's copy, so its entity type is
                    // Part and its action Drop.
                    DragItem<Document> copiedP = (DragItem<Document>)Clipboard.GetDataObject().GetData(typeof(DragItem<Document>));
                    Assert.Equal(EntityType.Part, copiedP.FromEntity.EntityType);
                    Assert.Equal(DragDropAction.Drop, copiedP.Action);
                }
            });
        }
    }
}

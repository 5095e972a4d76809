/*
 * Checks how a log panel reacts to item actions sent through Actions.PerformAction: a creation
 * adds a row, an update replaces the row and the preview, and a removal drops both. The theory
 * runs once for the G log with past-tense keys and once for the P log with present-tense ones. A
 * BackgroundManager started under the main module records the requests sent along the way, and the
 * expected request types differ per case.
 */
using System;
using System.Linq;
using Example;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Background.EventArgs;
using PELDEBEX.Client.Framework.Background.Types;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.ServerCluster.Common;
using Xunit;

namespace Tests
{
    /// <summary>
    /// items created, updated and removed elsewhere
    /// </summary>
    public class ItemEventTests
    {
        [Theory]
        [InlineData(ItemType.OpenOrder, Program.LogModuleG, StandardKeys.Created, StandardKeys.Updated, StandardKeys.Removed, RequestType.GetSelected, RequestType.GetHistory)]
        [InlineData(ItemType.Binary, Program.LogModuleP, StandardKeys.Create, StandardKeys.Update, StandardKeys.Remove, RequestType.Add, RequestType.Update)]
        public void ItemActionsAddReplaceAndRemoveRows(ItemType itemType, string module, StandardKeys created, StandardKeys updated, StandardKeys removed, RequestType createdRequest, RequestType updatedRequest)
        {
            Ui.Run(() =>
            {
                using (App app = App.Start())
                {
                    BackgroundManager background = Receiver.Start<BackgroundManager>(ModuleConstant.Main);
                    var list = itemType == ItemType.OpenOrder ? app.Form.LogG.TreeList : app.Form.LogP.TreeList;

                    // From four rows, the two creations leave five, so one of them adds no row,
                    // and exactly one request reaches the background module.
                    Actions.PerformAction<Document, StandardKeys>(module, created, null, new NewEventArgs<Document>(new Document(itemType, 8, "Someone else's.pdf", DateTime.Now), Program.OtherUserId, true));
                    Actions.PerformAction<Document, StandardKeys>(module, created, null, app.AddDocument(itemType, 9, "Quote.pdf"));
                    Assert.Equal(5, Ui.Names(list).Length);
                    Assert.Equal(createdRequest, ((RequestEventArgs)background.Received.Single()).Requests.Single().Type);

                    // the focused item changes: its row and the preview follow
                    var renamed = new NewEventArgs<Document>(new Document(itemType, 1, "Offer v2.pdf", DateTime.Now), Program.LoginUserId, true);
                    Actions.PerformAction<Document, StandardKeys>(module, updated, null, renamed);
                    // The preview follows the update asynchronously, so the test waits for the new
                    // name.
                    Ui.WaitFor(() => app.Form.Preview.Current.BinaryFileFriendlyName == "Offer v2.pdf", "the preview");
                    Assert.Equal("Offer v2.pdf", Ui.Names(list)[0]);
                    Assert.Equal("Offer v2.pdf", app.Form.Preview.Current.BinaryFileFriendlyName);
                    Assert.Contains(updatedRequest, background.Received.Cast<RequestEventArgs>().Select(r => r.Requests.Single().Type));
                    // Every recorded request came from a single sender.
                    Assert.Single(background.Senders.Distinct());

                    // Removing the renamed item drops its row and empties the preview.
                    Actions.PerformAction<Document, StandardKeys>(module, removed, null, renamed);
                    Assert.DoesNotContain("Offer v2.pdf", Ui.Names(list));
                    Assert.Null(app.Form.Preview.Current);
                }
            });
        }
    }
}

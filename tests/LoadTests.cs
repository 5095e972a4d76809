using System.Linq;
using Example;
using Xunit;

namespace Tests
{
    /// <summary>
    /// jobs 1-3 and 16: loading, reloading and querying the lists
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
                    foreach (var tree in new[] { app.Form.LogG.TreeList, app.Form.LogP.TreeList })
                    {
                        Assert.Equal(new[] { "Offer.pdf", "Order confirmation.pdf", "Delivery note.pdf", "Invoice.pdf" }, tree.Nodes.Select(n => n.GetValue("Name")));
                        Assert.Equal("Name", tree.Columns["Name"].Caption);
                        Assert.Equal("Offer.pdf", tree.FocusedArgs.Item.BinaryFileFriendlyName);
                    }
                }
            });
        }
    }
}

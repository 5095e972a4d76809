/*
 * Builds a window with the two document logs in the top row, the two entity lists in the middle
 * row, and the preview and view panels in the bottom row. On load it points each list at one
 * seeded entity. Program must set the server before the form is constructed, because each document
 * panel reads its table from the server in its constructor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.ServerCluster.Common;

namespace Example
{
    /// <summary>
    /// the main form: the document log and list of each version, the preview and the view
    /// </summary>
    public class MainForm : Form
    {
        public MainForm()
        {
            Text = "PELDEBEX base panels";
            Size = new Size(1280, 1000);

            TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 3 };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            // Row heights of 25, 63 and 12 percent add up to 100; the two columns split the width
            // evenly.
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 25));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 63));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 12));
            Controls.Add(layout);

            LogG = Add(layout, new DocumentLogPanelG(), 0, 0);
            LogP = Add(layout, new DocumentLogPanelP(), 1, 0);
            ListG = Add(layout, new DocumentListPanelG(), 0, 1);
            ListP = Add(layout, new DocumentListPanelP(), 1, 1);
            Preview = Add(layout, new PreviewPanel(), 0, 2);
            View = Add(layout, new ViewPanel(), 1, 2);
        }

        public DocumentLogPanelG LogG { get; private set; }
        public DocumentLogPanelP LogP { get; private set; }
        public DocumentListPanelG ListG { get; private set; }
        public DocumentListPanelP ListP { get; private set; }
        public PreviewPanel Preview { get; private set; }
        public ViewPanel View { get; private set; }

        /// <summary>
        /// the lists show the documents of the installation of sale 2026-001 (G) and of the rack's power supply (P)
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Runs after base.OnLoad. With the seeded relations, entity 2 relates to documents 1
            // and 2 in both the OpenOrder and Binary tables, so those are the documents that
            // Related can keep for ListG and ListP.
            ListG.ShowEntity(Entity(EntityType.SubItem, 2), Entity(EntityType.Sale, 1));
            ListP.ShowEntity(Entity(EntityType.Part, 2), Entity(EntityType.Hardware, 1));
        }

        private static IEntityItem Entity(EntityType entityType, int id)
        {
            return Shared.CommonDB.GetEntityItem(new EntityBase(entityType, id));
        }

        /// <summary>
        /// Fills the cell and returns the control typed as it was passed, so the constructor can
        /// store it in a typed property in one step.
        /// </summary>
        private static T Add<T>(TableLayoutPanel layout, T control, int column, int row) where T : Control
        {
            control.Dock = DockStyle.Fill;
            layout.Controls.Add(control, column, row);
            return control;
        }
    }
}

/*
 * Two module panels record what the document panels send them through the framework's supported
 * actions: the view keeps every document opened, in order, and the preview holds one current
 * document. Each constructor adds its child control and then registers its handlers. Every handler
 * casts the event arguments to NewEventArgs<Document> and returns null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Generic;

namespace Example
{
    /// <summary>
    /// view module: lists the documents opened (Open, Properties)
    /// </summary>
    public class ViewPanel : BaseUserControl
    {
        private readonly ListBox m_lstOpened = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly List<Document> m_opened = new List<Document>();

        public ViewPanel()
        {
            Controls.Add(m_lstOpened);
            // Registering in the constructor means the handlers exist as soon as the panel is
            // created.
            RegisterHandlers();
        }

        /// <summary>
        /// the documents opened, in order
        /// </summary>
        public IList<Document> Opened
        {
            get { return m_opened; }
        }

        public override void RegisterHandlers()
        {
            AddSupportedAction<Document, StandardKeys>(StandardKeys.Open, OnOpen);
            // Properties is handled like Open, so both append to the same list; the key shown in
            // front of the name tells the two apart.
            AddSupportedAction<Document, StandardKeys>(StandardKeys.Properties, OnOpen);
        }

        private EventArgs OnOpen(string key, object sender, EventArgs e)
        {
            Document document = ((NewEventArgs<Document>)e).Item;
            // Duplicates are kept: opening the same document twice adds it twice.
            m_opened.Add(document);
            m_lstOpened.Items.Add(key + ": " + document.BinaryFileFriendlyName);
            return null;
        }
    }

    /// <summary>
    /// preview module: shows the document attached (Attach, Parent) until it is detached (Detach, Clear)
    /// </summary>
    public class PreviewPanel : BaseUserControl
    {
        private readonly Label m_lblDocument = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, BackColor = Color.White };

        public PreviewPanel()
        {
            Controls.Add(m_lblDocument);
            RegisterHandlers();
        }

        /// <summary>
        /// the document shown, null when none
        /// </summary>
        public Document Current { get; private set; }

        public override void RegisterHandlers()
        {
            AddSupportedAction<Document, StandardKeys>(StandardKeys.Attach, OnShow);
            AddSupportedAction<Document, StandardKeys>(StandardKeys.Parent, OnShow);
            AddSupportedAction<Document, StandardKeys>(StandardKeys.Detach, OnClear);
            AddSupportedAction<Document, StandardKeys>(StandardKeys.Clear, OnClear);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Announces the preview through the default module, with this panel as sender, only
            // once the handle exists.
            ModuleInfoCollection.DefaultModule.RaiseSupportedEvent("Main.PreviewPanel.EventKeys.PreviewPanelCreated", this, EventArgs.Empty);
        }

        private EventArgs OnShow(string key, object sender, EventArgs e)
        {
            // A second Attach or Parent replaces the current document rather than adding another.
            Current = ((NewEventArgs<Document>)e).Item;
            m_lblDocument.Text = Current.BinaryFileFriendlyName;
            return null;
        }

        private EventArgs OnClear(string key, object sender, EventArgs e)
        {
            // Detach and Clear both reset to null and empty text, whichever document was shown.
            Current = null;
            m_lblDocument.Text = string.Empty;
            return null;
        }
    }
}

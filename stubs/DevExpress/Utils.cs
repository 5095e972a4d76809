// Stand-in for the DevExpress WinForms suite (not in this repository): DevExpress.Utils (tool tips, formats, appearances,
// change-reporting collection) and DevExpress.Utils.Drawing (object painters), built on System.Windows.Forms.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;

namespace DevExpress.Utils
{
    /// <summary>Stored only; the tool strips show the hints.</summary>
    public class ToolTipController : Component
    {
        public ToolTipController(IContainer container) => container?.Add(this);
    }

    public enum FormatType
    {
        /// <summary>
        /// Only None and DateTime exist in this stub; DevExpress also defines Numeric and Custom.
        /// </summary>
        None, DateTime
    }

    /// <summary>Display format of a column.</summary>
    public class FormatInfo
    {
        private FormatType m_formatType;
        private string m_formatString = "";

        public FormatType FormatType
        {
            get { return m_formatType; }
            set { m_formatType = value; Changed?.Invoke(); }
        }

        public string FormatString
        {
            get { return m_formatString; }
            set { m_formatString = value; Changed?.Invoke(); }
        }

        internal Action Changed { get; set; }

        /// <summary>Text of a value (a DateTime with FormatString when FormatType is DateTime).</summary>
        internal string Format(object value) =>
            m_formatType == FormatType.DateTime && value is DateTime date && m_formatString != "" ? date.ToString(m_formatString) : value?.ToString();
    }

    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseBorderColor { get; set; }
        public bool UseForeColor { get; set; }
    }

    /// <summary>Colours of one element, each used when its Options.Use* is set.</summary>
    public class AppearanceObject
    {
        public Color BackColor { get; set; }
        public Color BorderColor { get; set; }
        public Color ForeColor { get; set; }
        public AppearanceOptions Options { get; } = new AppearanceOptions();
    }

    /// <summary>Collection that reports every change to its owner.</summary>
    public class ItemCollection<T> : ObservableCollection<T>
    {
        internal ItemCollection(Action changed) => CollectionChanged += (s, e) => changed?.Invoke();

        public void AddRange(params T[] items)
        {
            foreach (T item in items)
            {
                Add(item);
            }
        }
    }
}

namespace DevExpress.Utils.Drawing
{
    /// <summary>What a painter draws and where.</summary>
    public class ObjectInfoArgs
    {
        public Graphics Graphics { get; set; }
        public Rectangle Bounds { get; set; }
    }

    /// <summary>Draws one kind of visual element.</summary>
    public abstract class ObjectPainter
    {
        public abstract void DrawObject(ObjectInfoArgs e);
    }
}

// Stand-in for the DevExpress WinForms suite (not in this repository): DevExpress.XtraEditors (panel, splitter), .Controls
// (editor enums, list items) and .Repository (editor settings that show tree list cells and feed bar editors), built on
// System.Windows.Forms.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors
{
    /// <summary>A plain panel.</summary>
    public class PanelControl : Panel
    {
    }

    /// <summary>A plain splitter.</summary>
    public class SplitterControl : Splitter
    {
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles
    {
        Default, NoBorder
    }

    public enum PictureSizeMode
    {
        Clip
    }

    public enum ProgressKind
    {
        Horizontal
    }

    public enum ProgressViewStyle
    {
        Solid, Broken
    }

    /// <summary>Entry of a checked combo: a value and its text.</summary>
    public class CheckedListBoxItem
    {
        public CheckedListBoxItem(object value, string description)
        {
            Value = value;
            Description = description;
        }

        public object Value { get; set; }
        public string Description { get; set; }
        public override string ToString() => Description;
    }

    /// <summary>Entry of a combo box; shows its value.</summary>
    public class ComboBoxItem
    {
        public ComboBoxItem(object value) => Value = value;
        public object Value { get; set; }
        public override string ToString() => Value?.ToString() ?? "";
    }

    /// <summary>Entry of an image combo: text, value and image index.</summary>
    public class ImageComboBoxItem
    {
        public ImageComboBoxItem(string description, object value, int imageIndex)
        {
            Description = description;
            Value = value;
            ImageIndex = imageIndex;
        }

        public string Description { get; set; }
        public object Value { get; set; }
        public int ImageIndex { get; set; }
        public override string ToString() => Description;
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>Editor settings shared by tree list columns and bar edit items.</summary>
    public class RepositoryItem : Component, ISupportInitialize
    {
        public string Name { get; set; }
        public BorderStyles BorderStyle { get; set; }

        /// <summary>Raised when the items change.</summary>
        internal event EventHandler Changed;

        /// <summary>True when a cell is drawn by Paint rather than shown as text.</summary>
        internal virtual bool Paints => false;

        internal virtual object DisplayValue(object value) => value;

        internal virtual void Paint(Graphics g, Rectangle r, object value, Font font)
        {
        }

        internal void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }
    }

    /// <summary>Shows a number 0..100 as a horizontal bar, with "NN%" when ShowTitle (and PercentView).</summary>
    public class RepositoryItemProgressBar : RepositoryItem
    {
        public bool PercentView { get; set; }
        public ProgressKind ProgressKind { get; set; }
        public ProgressViewStyle ProgressViewStyle { get; set; }
        public bool ShowTitle { get; set; }
        internal override bool Paints => true;

        internal override void Paint(Graphics g, Rectangle r, object value, Font font)
        {
            double p;
            double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out p);
            p = Math.Max(0, Math.Min(100, p));
            Rectangle box = Rectangle.Inflate(r, -2, -3), bar = Rectangle.Inflate(box, -1, -1);
            g.FillRectangle(SystemBrushes.Window, box);
            g.DrawRectangle(SystemPens.ControlDark, box);
            int length = (int)(bar.Width * p / 100), step = ProgressViewStyle == ProgressViewStyle.Broken ? 6 : Math.Max(1, length);
            for (int x = 0; x < length; x += step)
            {
                g.FillRectangle(Brushes.LimeGreen, bar.X + x, bar.Y, Math.Min(step == 6 ? 4 : length, length - x), bar.Height);
            }
            if (ShowTitle)
            {
                TextRenderer.DrawText(g, p.ToString("0") + (PercentView ? "%" : ""), font, box, SystemColors.ControlText,
                                      TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
        }
    }

    /// <summary>Drop-down of checkable entries; its value is the checked descriptions joined by ", ".</summary>
    public class RepositoryItemCheckedComboBoxEdit : RepositoryItem
    {
        public RepositoryItemCheckedComboBoxEdit() => Items = new ItemCollection<CheckedListBoxItem>(OnChanged);
        public ItemCollection<CheckedListBoxItem> Items { get; }
        public bool SelectAllItemVisible { get; set; } = true;
    }

    /// <summary>Combo box of items; a cell shows the text of the item whose value it holds.</summary>
    public class RepositoryItemComboBox : RepositoryItem
    {
        public RepositoryItemComboBox() => Items = new ItemCollection<object>(OnChanged);
        public ItemCollection<object> Items { get; }

        internal override object DisplayValue(object value) =>
            Items.FirstOrDefault(o => Equals((o as ComboBoxItem)?.Value ?? o, value))?.ToString() ?? value;
    }

    /// <summary>Shows an Image value unscaled and clipped.</summary>
    public class RepositoryItemPictureEdit : RepositoryItem
    {
        public PictureSizeMode SizeMode { get; set; }
        internal override bool Paints => true;

        internal override void Paint(Graphics g, Rectangle r, object value, Font font)
        {
            var image = value as Image;
            if (image != null)
            {
                GraphicsState state = g.Save();
                g.SetClip(r, CombineMode.Intersect);
                g.DrawImage(image, r.X + (r.Width - image.Width) / 2, r.Y + (r.Height - image.Height) / 2, image.Width, image.Height);
                g.Restore(state);
            }
        }
    }

    /// <summary>Shows the image (from SmallImages, an ImageList) of the item whose value a cell holds.</summary>
    public class RepositoryItemImageComboBox : RepositoryItem
    {
        public RepositoryItemImageComboBox() => Items = new ItemCollection<ImageComboBoxItem>(OnChanged);
        public ItemCollection<ImageComboBoxItem> Items { get; }
        public object SmallImages { get; set; }
        internal override bool Paints => true;

        internal override void Paint(Graphics g, Rectangle r, object value, Font font)
        {
            var images = SmallImages as ImageList;
            int index = Items.FirstOrDefault(i => Equals(i.Value, value))?.ImageIndex ?? -1;
            if (images != null && index >= 0 && index < images.Images.Count)
            {
                Image image = images.Images[index];
                g.DrawImage(image, r.X + 2, r.Y + (r.Height - image.Height) / 2, image.Width, image.Height);
            }
        }
    }
}

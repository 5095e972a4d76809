using System.Drawing;
using System.Windows.Forms;

namespace PELDEBEX.Client.Global
{
    /// <summary>
    /// the running client: its main form and its login user
    /// </summary>
    public static class Global
    {
        public static Form FrmMain { get; set; }

        public static int LoginUserId { get; set; }
    }
}

namespace PELDEBEX.Client.Icon
{
    /// <summary>
    /// the icons of the controls
    /// </summary>
    public static class ControlIconList
    {
        private static readonly Color[] s_colors = { Color.SteelBlue, Color.SeaGreen, Color.IndianRed, Color.Goldenrod, Color.SlateGray, Color.MediumPurple, Color.Teal, Color.Chocolate };
        private static ImageList s_imageList;

        /// <summary>
        /// 16x16 icons, one colour each
        /// </summary>
        public static ImageList ImageList
        {
            get
            {
                if (s_imageList == null)
                {
                    s_imageList = new ImageList { ImageSize = new Size(16, 16) };
                    foreach (Color color in s_colors)
                    {
                        Bitmap icon = new Bitmap(16, 16);
                        using (Graphics graphics = Graphics.FromImage(icon))
                        using (Brush brush = new SolidBrush(color))
                            graphics.FillEllipse(brush, 2, 2, 12, 12);
                        s_imageList.Images.Add(icon);
                    }
                }
                return s_imageList;
            }
        }
    }
}

namespace PELDEBEX.Client.Config
{
    /// <summary>
    /// how an item list is shown
    /// </summary>
    public class ItemListConfig
    {
        public bool ShowPreview { get; set; }
    }
}

namespace PELDEBEX.Client.Config.ClientPrompt
{
    /// <summary>
    /// when the client asks before acting
    /// </summary>
    public static class Prompt
    {
        /// <summary>
        /// deleting this many log items or more asks for confirmation
        /// </summary>
        public static int LogItemsConfirmDelete
        {
            get { return 2; }
        }
    }
}

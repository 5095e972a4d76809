/*
 * Provides the client's own message box, localized entity type names, a file existence check and
 * one-line subject formatting. PELDEBEXMessageBox.Show builds a MessageForm whose buttons come
 * from Results and whose image comes from SystemIcon, then shows it modally over the owner's form.
 * Entity names are read from LanguageService with keys built from the type name, or used as they
 * are when no translation is wanted. Disk and Format are small independent helpers.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PELDEBEX.Client.Language;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Library.FormLibrary
{
    /// <summary>
    /// the client's message box: a modal dialog that returns the button the user pressed
    /// </summary>
    public static class PELDEBEXMessageBox
    {
        public static DialogResult Show(string text)
        {
            return Show(null, text, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.None);
        }

        public static DialogResult Show(string text, string caption)
        {
            return Show(null, text, caption, MessageBoxButtons.OK, MessageBoxIcon.None);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(null, text, caption, buttons, icon);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // When the owner is a control, the dialog is given the form containing it, so the
            // dialog is centred over and modal to that form.
            Control control = owner as Control;
            using (MessageForm form = new MessageForm(text, caption, buttons, icon))
                return form.ShowDialog(control == null ? owner : control.FindForm());
        }

        /// <summary>
        /// the dialog: icon, text and one button per possible answer
        /// </summary>
        private class MessageForm : Form
        {
            public MessageForm(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
            {
                Text = caption;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterParent;
                MinimizeBox = MaximizeBox = ShowInTaskbar = false;
                AutoSize = true;
                AutoSizeMode = AutoSizeMode.GrowAndShrink;
                Padding = new Padding(10);

                FlowLayoutPanel buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
                DialogResult[] results = Results(buttons);
                // The panel flows right to left, so adding the results from last to first leaves
                // them in reading order. For YesNoCancel this shows Yes, No, Cancel from left to
                // right, and Enter presses Yes.
                for (int i = results.Length - 1; i >= 0; i--)
                {
                    Button button = new Button { Text = results[i].ToString(), DialogResult = results[i] };
                    buttonPanel.Controls.Add(button);
                    if (i == 0)
                        AcceptButton = button;
                }
                // Controls[0] is the first button added, which is the last result, so Escape picks
                // Cancel for OKCancel and No for YesNo. With a single OK button, OK is both the
                // accept and the cancel button.
                CancelButton = (IButtonControl)buttonPanel.Controls[0];

                Icon systemIcon = SystemIcon(icon);
                // A MaximumSize width of 420 with height 0 wraps long text at 420 pixels and
                // leaves the height unbounded. The 40-pixel left padding keeps the text clear of
                // the icon drawn at the top left, and with no icon there is no padding.
                Controls.Add(new Label { Text = text, AutoSize = true, MaximumSize = new Size(420, 0), Dock = DockStyle.Fill, Padding = new Padding(systemIcon == null ? 0 : 40, 8, 0, 8), Image = systemIcon == null ? null : systemIcon.ToBitmap(), ImageAlign = ContentAlignment.TopLeft });
                // Adding the fill-docked label before the bottom-docked panel puts the label first
                // in the z-order, so WinForms docks the panel first and the label fills the space
                // that is left.
                Controls.Add(buttonPanel);
            }

            private static DialogResult[] Results(MessageBoxButtons buttons)
            {
                switch (buttons)
                {
                    case MessageBoxButtons.OKCancel:
                        return new[] { DialogResult.OK, DialogResult.Cancel };
                    case MessageBoxButtons.YesNo:
                        return new[] { DialogResult.Yes, DialogResult.No };
                    case MessageBoxButtons.YesNoCancel:
                        return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                    case MessageBoxButtons.RetryCancel:
                        return new[] { DialogResult.Retry, DialogResult.Cancel };
                    case MessageBoxButtons.AbortRetryIgnore:
                        return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                    default:
                        // Any other value, including OK, gives a single OK button.
                        return new[] { DialogResult.OK };
                }
            }

            private static Icon SystemIcon(MessageBoxIcon icon)
            {
                switch (icon)
                {
                    case MessageBoxIcon.Question:
                        return SystemIcons.Question;
                    case MessageBoxIcon.Warning:
                        return SystemIcons.Warning;
                    case MessageBoxIcon.Error:
                        return SystemIcons.Error;
                    case MessageBoxIcon.Information:
                        return SystemIcons.Information;
                    default:
                        // MessageBoxIcon.None and any value not listed above give no image.
                        return null;
                }
            }
        }
    }
}

namespace PELDEBEX.Library.ClientLibrary
{
    /// <summary>
    /// names of entity and item types in the current language (keys "Entity.{type}" and "Entity.{type}.Plural")
    /// </summary>
    public static class Entity
    {
        /// <summary>
        /// the name of the entity type in the current language, capitalised or not
        /// </summary>
        public static string GetCurrentEntityName(EntityType type, bool singular, bool capitalized)
        {
            string name = type.ToString().GetEntityName(singular, true);
            // Only the first character is lowered, so a translated "Customer Contact" becomes
            // "customer Contact". A key with no translation comes back from GetString as the key
            // itself. The length check stops an empty result from being indexed.
            return capitalized || name.Length == 0 ? name : char.ToLower(name[0]) + name.Substring(1);
        }

        /// <summary>
        /// the name of an entity or item type, translated or as the type's name
        /// </summary>
        public static string GetEntityName(this string entityName, bool singular, bool translated)
        {
            // Untranslated plurals only add an "s", so "Customer" becomes "Customers".
            if (!translated)
                return singular ? entityName : entityName + "s";
            // The plural is looked up as its own key, for example "Entity.Sale.Plural".
            return LanguageService.GetString("Entity." + entityName + (singular ? string.Empty : ".Plural"));
        }

        public static string GetEntityName(this EntityType type, bool singular, bool translated)
        {
            return type.ToString().GetEntityName(singular, translated);
        }
    }
}

namespace PELDEBEX.Library.CommonLibrary
{
    /// <summary>
    /// local files
    /// </summary>
    public static class Disk
    {
        /// <summary>
        /// the path names an existing file
        /// </summary>
        public static bool IsValidFile(string path)
        {
            // A null or empty path returns false before any disk access, and File.Exists is false
            // for a directory.
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }
    }

    /// <summary>
    /// texts shown to the user
    /// </summary>
    public static class Format
    {
        private const int MaxSubjectLength = 60;

        /// <summary>
        /// the subject on one line, shortened when long
        /// </summary>
        public static string FormatSubject(string subject)
        {
            // A null subject becomes empty. Line breaks become spaces, so "a\r\nb" becomes "a  b".
            string text = (subject ?? string.Empty).Replace("\r", " ").Replace("\n", " ").Trim();
            // A 75-character subject keeps its first 57 characters plus "...", which is 60 in
            // total. A 60-character subject is returned unchanged.
            return text.Length <= MaxSubjectLength ? text : text.Substring(0, MaxSubjectLength - 3) + "...";
        }
    }
}

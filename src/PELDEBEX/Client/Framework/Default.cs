using System.Collections.Generic;
using System.Windows.Forms;
using PELDEBEX.Client.Framework.Default.Types;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Client.Framework.Default
{
    /// <summary>
    /// keys of the events on the client's event bus
    /// </summary>
    public static class EventKeys
    {
        public const string ItemUpdated = "Default.EventKeys.ItemUpdated";
        public const string UnreadCount = "Default.EventKeys.UnreadCount";
    }
}

namespace PELDEBEX.Client.Framework.Default.Types
{
    /// <summary>
    /// state of the connection to the server
    /// </summary>
    public enum ConnectionStatus
    {
        /// <summary>
        /// Values follow declaration order (0, 1, 2), so inserting or reordering members changes
        /// the number any stored or compared status holds.
        /// </summary>
        Disconnected,
        Connected,
        FinishedLogin
    }

    /// <summary>
    /// kinds of item updates
    /// </summary>
    public enum ItemUpdatedType
    {
        NewItem,
        ChangedItem
    }
}

namespace PELDEBEX.Client.Framework.Default.EventArgs
{
    /// <summary>
    /// the connection state changed
    /// </summary>
    public class ConnectionStatusEventArgs : System.EventArgs
    {
        public ConnectionStatusEventArgs(ConnectionStatus connected, frmProgress frmProgress)
        {
            Connected = connected;
            FrmProgress = frmProgress;
        }

        public ConnectionStatus Connected { get; private set; }

        /// <summary>
        /// the progress form of the login, null when none is shown
        /// </summary>
        public frmProgress FrmProgress { get; private set; }
    }

    /// <summary>
    /// shows the steps of a long operation
    /// </summary>
    public class frmProgress : Form
    {
        private readonly Label m_lblStep = new Label { Dock = DockStyle.Top, AutoSize = true };
        /// <summary>
        /// With the default Maximum of 100, a Step of 10 fills the bar after ten calls to step;
        /// later calls leave it full, since PerformStep stops at Maximum.
        /// </summary>
        private readonly ProgressBar m_prgSteps = new ProgressBar { Dock = DockStyle.Bottom, Step = 10 };

        public frmProgress()
        {
            // A fixed border stops the user resizing the dialog, so the top label and bottom bar
            // keep the 320 by 90 layout.
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Size = new System.Drawing.Size(320, 90);
            Controls.Add(m_lblStep);
            Controls.Add(m_prgSteps);
        }

        /// <summary>
        /// shows the next step
        /// </summary>
        public void step(string message)
        {
            // This touches controls, so call it on the thread that created the form.
            m_lblStep.Text = message;
            m_prgSteps.PerformStep();
        }
    }

    /// <summary>
    /// items were updated
    /// </summary>
    public class ItemUpdatedEventArgs<TArgs> : System.EventArgs
    {
        /// <summary>
        /// Without a type, the update counts as a change, not a new item.
        /// </summary>
        public ItemUpdatedEventArgs(List<TArgs> args)
            : this(args, ItemUpdatedType.ChangedItem)
        {
        }

        public ItemUpdatedEventArgs(List<TArgs> args, ItemUpdatedType type)
        {
            // The caller's list itself is kept, not a copy, so later changes to it show in Args.
            Args = args;
            Type = type;
        }

        public IList<TArgs> Args { get; private set; }

        public ItemUpdatedType Type { get; private set; }
    }

    /// <summary>
    /// progress of the loading of an item's file
    /// </summary>
    public class LoadingEventArgs<T> : System.EventArgs
    {
        public LoadingEventArgs(string name, System.DateTime timestamp, long total, long current)
        {
        }
    }

    /// <summary>
    /// dragged items moved to an entity
    /// </summary>
    public class MoveEventArgs<TDrag, TArgs> : System.EventArgs
    {
        public MoveEventArgs(string module, TDrag dragItem, TArgs[] items, IEntityItem moveToEntity, IEntityItem parent)
        {
            DragItem = dragItem;
            Items = items;
            MoveToEntity = moveToEntity;
            Parent = parent;
        }

        public TDrag DragItem { get; private set; }
        public TArgs[] Items { get; private set; }
        public IEntityItem MoveToEntity { get; private set; }
        public IEntityItem Parent { get; private set; }
    }

    /// <summary>
    /// the number of unread items of a type in a list
    /// </summary>
    public class UnreadCountEventArgs : System.EventArgs
    {
        public UnreadCountEventArgs(ItemType itemType, int count)
        {
            ItemType = itemType;
            Count = count;
        }

        public ItemType ItemType { get; private set; }

        public int Count { get; private set; }
    }
}

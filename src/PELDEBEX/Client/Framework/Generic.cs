using System;
using PELDEBEX.Client.Framework.BaseWorker;
using PELDEBEX.Client.Framework.DragDrop;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;

namespace PELDEBEX.Client.Framework.Generic
{
    /// <summary>
    /// an item as the client shows it to the login user
    /// </summary>
    [Serializable]
    public class NewEventArgs<T> : EventArgs, IOwnerItem, IBaseWorkerArgs where T : IGenericItem
    {
        /// <summary>
        /// Built this way, IsLoaded is false and Timestamp is DateTime.MinValue.
        /// </summary>
        public NewEventArgs(T item, int userId, bool isKnown)
        {
            Item = item;
            UserId = userId;
            IsKnown = isKnown;
        }

        /// <summary>
        /// args of an item loaded from the server at the item's timestamp
        /// </summary>
        public NewEventArgs(T item, int userId, bool isKnown, bool isLoaded, DateTime timestamp)
            : this(item, userId, isKnown)
        {
            IsLoaded = isLoaded;
            Timestamp = timestamp;
        }

        public T Item { get; private set; }

        /// <summary>
        /// the user the item is shown to
        /// </summary>
        public int UserId { get; private set; }

        public bool IsKnown { get; private set; }

        /// <summary>
        /// the item was loaded from the server, at Timestamp
        /// </summary>
        public bool IsLoaded { get; private set; }

        public DateTime Timestamp { get; private set; }

        /// <summary>
        /// identifies the item in lists
        /// </summary>
        public string UID
        {
            // Joins the type and the id: type text A with id 42 gives "A:42", so the same id under
            // two types yields two UIDs. Reading it while Item is null throws
            // NullReferenceException.
            get { return Item.ItemType + ":" + Item.ItemId; }
        }

        /// <summary>
        /// local copy of the item's file
        /// </summary>
        public string BinaryFilePath { get; set; }

        public ItemDirection ItemDirection { get; private set; }

        /// <summary>
        /// These read through Item on every call, so they follow the current item rather than a
        /// snapshot.
        /// </summary>
        int IBaseWorkerArgs.ItemId
        {
            get { return Item.ItemId; }
        }

        string IBaseWorkerArgs.BinaryFileFriendlyName
        {
            get { return Item.BinaryFileFriendlyName; }
        }

        ItemType IOwnerItem.ItemType
        {
            get { return Item.ItemType; }
        }
    }

    /// <summary>
    /// keys of the standard actions
    /// </summary>
    public enum StandardKeys
    {
        Created,
        Updated,
        Removed,
        Refresh,
        /// <summary>
        /// ADD shares this value, 4. Enum.ToString of that value may give either name, so compare
        /// values, not names.
        /// </summary>
        Associate,
        Loading,
        Attach,
        Detach,
        Open,
        Preview,
        Create,
        Update,
        Remove,
        RefreshData,
        Parent,
        Clear,
        Select,
        Properties,
        RefreshList,

        /// <summary>
        /// name of Associate in the PELDEBEX.Library panels
        /// </summary>
        ADD = Associate
    }

    /// <summary>
    /// how dragged items were copied
    /// </summary>
    public enum CopyType
    {
        Copy,
        Move
    }

    /// <summary>
    /// dragged items, whatever their type
    /// </summary>
    public interface IDragItem
    {
        EntityBase FromEntity { get; }
        Array Items { get; }
    }

    /// <summary>
    /// items dragged or copied from a module
    /// </summary>
    [Serializable]
    public class DragItem<T> : IDragItem where T : IGenericItem
    {
        public DragItem(string module, NewEventArgs<T>[] items)
        {
            Args = items;
        }

        /// <summary>
        /// Action is left at its default value here.
        /// </summary>
        public DragItem(string module, NewEventArgs<T>[] items, EntityBase fromEntity, CopyType type)
            : this(module, items)
        {
            FromEntity = fromEntity;
            CopyType = type;
        }

        /// <summary>
        /// CopyType is left at its default, Copy, whatever the action.
        /// </summary>
        public DragItem(string module, NewEventArgs<T>[] items, EntityBase fromEntity, DragDropAction action)
            : this(module, items)
        {
            FromEntity = fromEntity;
            Action = action;
        }

        public NewEventArgs<T>[] Args { get; private set; }

        /// <summary>
        /// the entity the items were dragged from (null: none)
        /// </summary>
        public EntityBase FromEntity { get; private set; }

        public CopyType CopyType { get; private set; }

        public DragDropAction Action { get; private set; }

        /// <summary>
        /// This hands out the Args array itself; writing into it changes this drag.
        /// </summary>
        Array IDragItem.Items
        {
            get { return Args; }
        }
    }
}

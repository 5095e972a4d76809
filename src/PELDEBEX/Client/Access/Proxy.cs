using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;

namespace PELDEBEX.Client.Access.Proxy
{
    /// <summary>
    /// the server the client works with
    /// </summary>
    public static class ServerProvider
    {
        public static IClientImpl Server { get; set; }
    }

    /// <summary>
    /// the server's services
    /// </summary>
    public interface IClientImpl
    {
        IItemRelationDB ItemRelationDB { get; }
        IItemNewDB ItemNewDB { get; }
        IItemLinkDB ItemLinkDB { get; }
        IPermissionDB PermissionDB { get; }
        ICommonDB CommonDB { get; }

        /// <summary>
        /// deletes an item with its relations, links and unread marks
        /// </summary>
        void DeleteItem(ItemType itemType, int itemId);
    }

    /// <summary>
    /// the items of one type
    /// </summary>
    public interface IBaseDB<T>
    {
        /// <summary>
        /// the user's items changed since fromTimestamp
        /// </summary>
        IList<T> ReadAll(int userId, DateTime fromTimestamp);
    }

    /// <summary>
    /// relations between entities and items
    /// </summary>
    public interface IItemRelationDB
    {
        bool Contains(EntityType leftType, int leftId, ItemType rightType, int rightId, ItemDirection direction);
        void Insert(ItemRelation relation);
        void Delete(ItemRelation relation);

        /// <summary>
        /// the relations of an item
        /// </summary>
        IList<ItemRelation> ListAll(ItemType itemType, int itemId);
    }

    /// <summary>
    /// unread marks of items, per user
    /// </summary>
    public interface IItemNewDB
    {
        bool IsNew(ItemType itemType, int itemId, int userId);
        void MarkRead(ItemType itemType, int itemId, int userId);
    }

    /// <summary>
    /// links between items
    /// </summary>
    public interface IItemLinkDB
    {
        bool Contains(ItemType primaryType, int primaryId, ItemType secondaryType, int secondaryId);
        void Insert(ItemLink link);
    }

    /// <summary>
    /// what users may do with kinds of items
    /// </summary>
    public interface IPermissionDB
    {
        bool IsAuthorized(IOwnerItem item, AccessRight right);
        bool IsAuthorized(IOwnerItem[] items, AccessRight right);
    }

    /// <summary>
    /// entities
    /// </summary>
    public interface ICommonDB
    {
        IEntityItem GetEntityItem(EntityBase entity);
    }

    /// <summary>
    /// the server's permissions and entities
    /// </summary>
    public static class Shared
    {
        public static IPermissionDB PermissionDB
        {
            get { return ServerProvider.Server.PermissionDB; }
        }

        public static ICommonDB CommonDB
        {
            get { return ServerProvider.Server.CommonDB; }
        }
    }

    /// <summary>
    /// progress of a file transfer
    /// </summary>
    public class FileTransferEventArgs : EventArgs
    {
        public FileTransferEventArgs(long bytesTransferred, long bytesTotal, string message)
        {
            BytesTransferred = bytesTransferred;
            BytesTotal = bytesTotal;
            Message = message;
        }

        public long BytesTransferred { get; private set; }
        public long BytesTotal { get; private set; }
        public string Message { get; private set; }
    }
}

namespace PELDEBEX.Client.Access.Cache.Shared
{
    using PELDEBEX.Client.Access.Proxy;

    /// <summary>
    /// entities of the server
    /// </summary>
    public static class CommonDB
    {
        public static IEntityItem GetEntityItem(EntityBase entity)
        {
            return ServerProvider.Server.CommonDB.GetEntityItem(entity);
        }
    }
}

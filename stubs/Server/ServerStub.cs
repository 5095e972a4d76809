// Stand-in for the PELDEBEX server (not in this repository): keeps items, relations, links, unread marks,
// permissions and entities in memory and answers the client's access interfaces from what was stored.
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;

namespace ServerStandIn
{
    /// <summary>
    /// the server: all its stores in memory
    /// </summary>
    public class ServerStub : IClientImpl, IItemRelationDB, IItemNewDB, IItemLinkDB, IPermissionDB, ICommonDB
    {
        #region Fields

        private readonly object m_lock = new object();
        private readonly Dictionary<ItemType, IItemTable> m_tables = new Dictionary<ItemType, IItemTable>();
        private readonly List<ItemRelation> m_relations = new List<ItemRelation>();
        private readonly List<ItemLink> m_links = new List<ItemLink>();
        private readonly HashSet<Tuple<ItemType, int, int>> m_unread = new HashSet<Tuple<ItemType, int, int>>();
        private readonly HashSet<Tuple<int, ItemType, AccessRight>> m_permissions = new HashSet<Tuple<int, ItemType, AccessRight>>();
        private readonly Dictionary<Tuple<EntityType, int>, IEntityItem> m_entities = new Dictionary<Tuple<EntityType, int>, IEntityItem>();

        #endregion

        #region Stores

        /// <summary>
        /// the items of a type
        /// </summary>
        public ItemTable<T> Items<T>(ItemType itemType) where T : IGenericItem
        {
            lock (m_lock)
            {
                IItemTable table;
                if (!m_tables.TryGetValue(itemType, out table))
                    m_tables[itemType] = table = new ItemTable<T>(m_lock);
                return (ItemTable<T>)table;
            }
        }

        public IEntityItem AddEntity(EntityType entityType, int id, string name)
        {
            IEntityItem entity = new EntityItem(new EntityBase(entityType, id), name);
            lock (m_lock)
                m_entities[Tuple.Create(entityType, id)] = entity;
            return entity;
        }

        /// <summary>
        /// the item is unread for the user
        /// </summary>
        public void MarkNew(ItemType itemType, int itemId, int userId)
        {
            lock (m_lock)
                m_unread.Add(Tuple.Create(itemType, itemId, userId));
        }

        public void Grant(int userId, ItemType itemType, AccessRight right)
        {
            lock (m_lock)
                m_permissions.Add(Tuple.Create(userId, itemType, right));
        }

        #endregion

        #region IClientImpl

        public IItemRelationDB ItemRelationDB
        {
            get { return this; }
        }

        public IItemNewDB ItemNewDB
        {
            get { return this; }
        }

        public IItemLinkDB ItemLinkDB
        {
            get { return this; }
        }

        public IPermissionDB PermissionDB
        {
            get { return this; }
        }

        public ICommonDB CommonDB
        {
            get { return this; }
        }

        public void DeleteItem(ItemType itemType, int itemId)
        {
            lock (m_lock)
            {
                IItemTable table;
                if (m_tables.TryGetValue(itemType, out table))
                    table.Remove(itemId);
                m_relations.RemoveAll(r => r.RightType == itemType && r.RightId == itemId);
                m_links.RemoveAll(l => (l.PrimaryType == itemType && l.PrimaryId == itemId) || (l.SecondaryType == itemType && l.SecondaryId == itemId));
                m_unread.RemoveWhere(u => u.Item1 == itemType && u.Item2 == itemId);
            }
        }

        #endregion

        #region IItemRelationDB

        public bool Contains(EntityType leftType, int leftId, ItemType rightType, int rightId, ItemDirection direction)
        {
            lock (m_lock)
                return m_relations.Any(r => r.LeftType == leftType && r.LeftId == leftId && r.RightType == rightType && r.RightId == rightId && r.Direction == direction);
        }

        public void Insert(ItemRelation relation)
        {
            lock (m_lock)
                m_relations.Add(relation);
        }

        public void Delete(ItemRelation relation)
        {
            lock (m_lock)
                m_relations.RemoveAll(r => r.LeftType == relation.LeftType && r.LeftId == relation.LeftId && r.RightType == relation.RightType && r.RightId == relation.RightId && r.Direction == relation.Direction);
        }

        public IList<ItemRelation> ListAll(ItemType itemType, int itemId)
        {
            lock (m_lock)
                return m_relations.Where(r => r.RightType == itemType && r.RightId == itemId).ToList();
        }

        #endregion

        #region IItemNewDB

        public bool IsNew(ItemType itemType, int itemId, int userId)
        {
            lock (m_lock)
                return m_unread.Contains(Tuple.Create(itemType, itemId, userId));
        }

        public void MarkRead(ItemType itemType, int itemId, int userId)
        {
            lock (m_lock)
                m_unread.Remove(Tuple.Create(itemType, itemId, userId));
        }

        #endregion

        #region IItemLinkDB

        public bool Contains(ItemType primaryType, int primaryId, ItemType secondaryType, int secondaryId)
        {
            lock (m_lock)
                return m_links.Any(l => l.PrimaryType == primaryType && l.PrimaryId == primaryId && l.SecondaryType == secondaryType && l.SecondaryId == secondaryId);
        }

        public void Insert(ItemLink link)
        {
            lock (m_lock)
                m_links.Add(link);
        }

        #endregion

        #region IPermissionDB

        public bool IsAuthorized(IOwnerItem item, AccessRight right)
        {
            lock (m_lock)
                return m_permissions.Contains(Tuple.Create(item.UserId, item.ItemType, right));
        }

        public bool IsAuthorized(IOwnerItem[] items, AccessRight right)
        {
            return items.All(i => IsAuthorized(i, right));
        }

        #endregion

        #region ICommonDB

        public IEntityItem GetEntityItem(EntityBase entity)
        {
            IEntityItem item;
            lock (m_lock)
                m_entities.TryGetValue(Tuple.Create(entity.EntityType, entity.Id), out item);
            return item;
        }

        #endregion
    }

    /// <summary>
    /// a store of items that can remove by id
    /// </summary>
    internal interface IItemTable
    {
        void Remove(int itemId);
    }

    /// <summary>
    /// the items of one type and their owners
    /// </summary>
    public class ItemTable<T> : IBaseDB<T>, IItemTable where T : IGenericItem
    {
        private readonly object m_lock;
        private readonly Dictionary<int, Tuple<T, int>> m_items = new Dictionary<int, Tuple<T, int>>();

        internal ItemTable(object serverLock)
        {
            m_lock = serverLock;
        }

        public void Add(T item, int ownerUserId)
        {
            lock (m_lock)
                m_items[item.ItemId] = Tuple.Create(item, ownerUserId);
        }

        public IList<T> ReadAll(int userId, DateTime fromTimestamp)
        {
            lock (m_lock)
                return m_items.Values.Where(i => i.Item2 == userId && i.Item1.ItemTimestamp >= fromTimestamp).Select(i => i.Item1).OrderBy(i => i.ItemId).ToList();
        }

        void IItemTable.Remove(int itemId)
        {
            m_items.Remove(itemId);
        }
    }

    /// <summary>
    /// an entity with its name
    /// </summary>
    public class EntityItem : IEntityItem
    {
        public EntityItem(EntityBase entity, string name)
        {
            Entity = entity;
            Name = name;
        }

        public EntityBase Entity { get; private set; }
        public string Name { get; private set; }

        public EntityType EntityType
        {
            get { return Entity.EntityType; }
        }

        public int Id
        {
            get { return Entity.Id; }
        }
    }
}

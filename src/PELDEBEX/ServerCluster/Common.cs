using System;

namespace PELDEBEX.ServerCluster.Common
{
    /// <summary>
    /// an item kept by the server
    /// </summary>
    public interface IGenericItem
    {
        int ItemId { get; }
        string BinaryFileFriendlyName { get; }
        DateTime ItemTimestamp { get; }
        bool IsKnown { get; }
        ItemType ItemType { get; }
    }

    /// <summary>
    /// kinds of items
    /// </summary>
    public enum ItemType
    {
        None,
        Unknown,
        Binary,
        OpenOrder
    }

    /// <summary>
    /// kinds of entities items are related to
    /// </summary>
    public enum EntityType
    {
        SubItem,
        Sale,
        Complainant,
        Patient,
        Action,
        Review,
        Hardware,
        Part,
        Department,
        User,
        Customer,
        CustomerContact
    }

    /// <summary>
    /// level of an entity in a query
    /// </summary>
    public enum EntityLevel
    {
        Entity,
        Parent
    }

    /// <summary>
    /// direction of an item relation
    /// </summary>
    public enum ItemDirection
    {
        None,
        Incoming,
        Outgoing
    }

    /// <summary>
    /// reference to an entity
    /// </summary>
    [Serializable]
    public class EntityBase
    {
        public EntityBase(EntityType entityType, int id)
        {
            EntityType = entityType;
            Id = id;
        }

        public EntityType EntityType { get; private set; }

        public int Id { get; private set; }
    }

    /// <summary>
    /// an entity as shown to the user
    /// </summary>
    public interface IEntityItem
    {
        EntityType EntityType { get; }
        int Id { get; }
        string Name { get; }
        EntityBase Entity { get; }
    }

    /// <summary>
    /// relation between an entity (left) and an item (right)
    /// </summary>
    public class ItemRelation
    {
        public ItemRelation(EntityType leftType, int leftId, ItemType rightType, int rightId, ItemDirection direction)
        {
            LeftType = leftType;
            LeftId = leftId;
            RightType = rightType;
            RightId = rightId;
            Direction = direction;
        }

        public EntityType LeftType { get; private set; }
        public int LeftId { get; private set; }
        public ItemType RightType { get; private set; }
        public int RightId { get; private set; }
        public ItemDirection Direction { get; private set; }
    }

    /// <summary>
    /// link between two items
    /// </summary>
    public class ItemLink
    {
        public ItemType PrimaryType { get; set; }
        public int PrimaryId { get; set; }
        public ItemType SecondaryType { get; set; }
        public int SecondaryId { get; set; }
    }

    /// <summary>
    /// shared constants
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// smallest date the database stores: loading from it loads everything
        /// </summary>
        public static readonly DateTime SqlMinimumDateTime = new DateTime(1753, 1, 1);

        public const string MsgDuplicateMoveEntry = "DragDrop.DuplicateMoveEntry";
        public const string MsgConfirmMoveItem = "DragDrop.ConfirmMoveItem";
    }
}

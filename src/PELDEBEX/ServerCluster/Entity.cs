using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.ServerCluster.Entity
{
    /// <summary>
    /// rights a user can have on a kind of item
    /// </summary>
    public enum AccessRight
    {
        Noaccess,
        CreateItem,
        DeleteItem
    }

    /// <summary>
    /// an item of a kind owned by a user
    /// </summary>
    public interface IOwnerItem
    {
        ItemType ItemType { get; }
        int UserId { get; }
    }

    /// <summary>
    /// the kind of item a user wants to create
    /// </summary>
    public class OwnerItem : IOwnerItem
    {
        public OwnerItem(ItemType itemType, int userId)
        {
            ItemType = itemType;
            UserId = userId;
        }

        public ItemType ItemType { get; private set; }
        public int UserId { get; private set; }
    }
}

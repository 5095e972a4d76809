using System.Collections.Generic;
using PELDEBEX.Client.Framework.Background.Types;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Client.Framework.Main.Shell.Types;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Client.Framework.Business
{
    /// <summary>
    /// items to relate to an entity (and its parent)
    /// </summary>
    public class AssociateEventArgs<T> : System.EventArgs where T : IGenericItem
    {
        public AssociateEventArgs(string module, NewEventArgs<T>[] items, EntityType entityType, IEntityItem entity, EntityType parentType, IEntityItem parent)
        {
            Items = items;
            Entity = entity;
            Parent = parent;
        }

        public NewEventArgs<T>[] Items { get; private set; }
        public IEntityItem Entity { get; private set; }
        public IEntityItem Parent { get; private set; }
    }
}

namespace PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs
{
    /// <summary>
    /// the entities a list shows the items of, and their parent
    /// </summary>
    public class MultiEntityArgs
    {
        public MultiEntityArgs(IEntityItem[] entities, IEntityItem parentEntity)
        {
            Entities = entities;
            ParentEntity = parentEntity;
        }

        public IEntityItem[] Entities { get; private set; }
        public IEntityItem ParentEntity { get; private set; }
    }

    /// <summary>
    /// entities to select in the business panel
    /// </summary>
    public class SelectItemsArgs : System.EventArgs
    {
        public SelectItemsArgs(EntityType type, IEntityItem[] items)
        {
            Items = items;
        }

        public IEntityItem[] Items { get; private set; }
    }
}

namespace PELDEBEX.Client.Framework.Main.Shell.EventArgs
{
    /// <summary>
    /// nav bar item for the shell to show
    /// </summary>
    public class ShowNavBarItemArgs : System.EventArgs
    {
        public ShowNavBarItemArgs(NavBarItemType type)
        {
            Type = type;
        }

        public NavBarItemType Type { get; private set; }
    }
}

namespace PELDEBEX.Client.Framework.Main.Shell.Types
{
    /// <summary>
    /// nav bar items of the shell
    /// </summary>
    public enum NavBarItemType
    {
        Complainants,
        Patients,
        Actions,
        Reviews,
        Department,
        User,
        Customer,
        Contact
    }
}

namespace PELDEBEX.Client.Framework.Background.EventArgs
{
    /// <summary>
    /// requests for the background manager
    /// </summary>
    public class RequestEventArgs : System.EventArgs
    {
        public RequestEventArgs(List<RequestInfo> requests)
        {
            Requests = requests;
        }

        public List<RequestInfo> Requests { get; private set; }
    }
}

namespace PELDEBEX.Client.Framework.Background.Types
{
    /// <summary>
    /// kinds of background requests
    /// </summary>
    public enum RequestType
    {
        GetSelected,
        GetHistory,
        Add,
        Update
    }

    /// <summary>
    /// what the background manager is to fetch for an item of a list
    /// </summary>
    public class RequestInfo
    {
        public RequestInfo(object treeList, RequestType type, ItemType itemType, int itemId, object parameter, object args)
        {
            Type = type;
        }

        public RequestType Type { get; private set; }
    }
}

namespace PELDEBEX.Client.Framework.Translation
{
    /// <summary>
    /// language keys of the framework
    /// </summary>
    public static class LanguageConstKey
    {
        public const string ExceptionRefreshing = "Msg.ExceptionRefreshing";
        public const string Error = "Caption.Error";
        public const string CannotAddItemToList = "Msg.CannotAddItemToList";
        public const string ErrorOccured = "Msg.ErrorOccured";
    }
}

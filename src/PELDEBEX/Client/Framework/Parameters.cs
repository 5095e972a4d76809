using System.Windows.Forms;
using PELDEBEX.Client.Framework.Base;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Client.Framework.BaseWorker
{
    /// <summary>
    /// an item handled by the workers and lists
    /// </summary>
    public interface IBaseWorkerArgs
    {
        int ItemId { get; }
        string BinaryFileFriendlyName { get; }
        string UID { get; }
        string BinaryFilePath { get; set; }
    }

    /// <summary>
    /// secondary items to link to a primary item
    /// </summary>
    public class LinkEventArgs<T, Q> where T : IGenericItem where Q : IBaseWorkerArgs
    {
        public LinkEventArgs(T primaryItem, ItemType primaryType, Q[] secondaryItems, ItemType secondaryType)
        {
            PrimaryItem = primaryItem;
            PrimaryType = primaryType;
            SecondaryItems = secondaryItems;
            SecondaryType = secondaryType;
        }

        public T PrimaryItem { get; private set; }
        public ItemType PrimaryType { get; private set; }
        public Q[] SecondaryItems { get; private set; }
        public ItemType SecondaryType { get; private set; }
    }
}

namespace PELDEBEX.Client.Framework.Base
{
    /// <summary>
    /// parameter of a drop
    /// </summary>
    public interface IBaseParam
    {
    }
}

namespace PELDEBEX.Client.Framework.DragDrop
{
    /// <summary>
    /// parameter of a drop
    /// </summary>
    public interface IDragParam : IBaseParam
    {
    }

    public delegate void DropActionDelegate(object data, IDragParam param);

    public delegate DragDropEffects DropEffectDelegate(object data, IDragParam param);

    /// <summary>
    /// what a drag item is dragged for
    /// </summary>
    public enum DragDropAction
    {
        Drop,
        Move
    }

    /// <summary>
    /// kinds of drops
    /// </summary>
    public enum DropType
    {
        Drop,
        MoveDrop
    }

    /// <summary>
    /// the entity items are dropped to, and its parent
    /// </summary>
    public class CopyItemParam : IDragParam
    {
        public CopyItemParam(IEntityItem destEntity, IEntityItem parentEntity)
        {
            DestEntity = destEntity;
            ParentEntity = parentEntity;
        }

        public IEntityItem DestEntity { get; private set; }
        public IEntityItem ParentEntity { get; private set; }
    }
}

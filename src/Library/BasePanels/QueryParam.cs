/*
 * Holds a query key: an entity, its parent entity and a level. Two keys are equal when all three
 * match, and the hash is built from both entities' type and Id plus the level.
 */
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Library.BasePanels
{
    public class QueryParam
    {
        public EntityBase Entity { get; set; }

        public EntityBase ParentEntity { get; set; }

        public EntityLevel Level { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == this)
                return true;
            if (obj == null)
                return false;
            if (obj.GetType() != GetType())
                return false;
            QueryParam other = (QueryParam)obj;
            return Entity == other.Entity && ParentEntity == other.ParentEntity && Level == other.Level;
        }

        public override int GetHashCode()
        {
            return string.Format("{0}~~{1}~~{2}~~{3}~~{4}", Entity.EntityType, Entity.Id, ParentEntity.EntityType, ParentEntity.Id, Level).GetHashCode();
        }
    }
}

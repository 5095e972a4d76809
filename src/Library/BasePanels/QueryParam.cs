using System.Runtime.CompilerServices;

using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Library.BasePanels
{
    public class QueryParam
    {
        public EntityBase Entity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public EntityBase ParentEntity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public EntityLevel Level
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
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

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            return string.Format("{0}~~{1}~~{2}~~{3}~~{4}", Entity.EntityType, Entity.Id, ParentEntity.EntityType, ParentEntity.Id, Level).GetHashCode();
        }
    }
}

// Part of the plain stand-in of the Windows Phone platform: LINQ to SQL association holders (EntityRef, EntitySet).
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Data.Linq
{
    internal interface IEntityRef
    {
        object Entity { get; }
    }

    internal interface IEntitySet
    {
        void Load(IEnumerable<object> entities);
    }

    public struct EntityRef<TEntity> : IEntityRef where TEntity : class
    {
        private TEntity entity;
        private bool assigned;

        public EntityRef(TEntity entity)
        {
            this.entity = entity;
            assigned = true;
        }

        public TEntity Entity
        {
            get { return entity; }
            set { entity = value; assigned = true; }
        }

        public bool HasLoadedOrAssignedValue => assigned;

        object IEntityRef.Entity => entity;
    }

    // Adding an entity already held does nothing; the callbacks run after the list changed, so a
    // callback that adds or removes the same entity again finds it already done.
    public sealed class EntitySet<TEntity> : Collection<TEntity>, IEntitySet where TEntity : class
    {
        private readonly Action<TEntity> onAdd, onRemove;

        public EntitySet() { }

        public EntitySet(Action<TEntity> onAdd, Action<TEntity> onRemove)
        {
            this.onAdd = onAdd;
            this.onRemove = onRemove;
        }

        protected override void InsertItem(int index, TEntity item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            if (Contains(item)) return;
            base.InsertItem(index, item);
            onAdd?.Invoke(item);
        }

        protected override void RemoveItem(int index)
        {
            TEntity item = this[index];
            base.RemoveItem(index);
            onRemove?.Invoke(item);
        }

        // Loading from the store fills the set without the callbacks, as the rows already agree.
        void IEntitySet.Load(IEnumerable<object> entities)
        {
            Items.Clear();
            foreach (object e in entities) Items.Add((TEntity)e);
        }
    }
}

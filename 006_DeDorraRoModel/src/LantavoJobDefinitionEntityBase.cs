namespace De.DorraRo.Model
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// Base of the job definition entities: property change notification, the walk over the object graph, temporary IDs
    /// and deep copies without the parent.
    /// </summary>
    [DataContract(IsReference = true)]
    public abstract class LantavoJobDefinitionEntityBase : ILantavoJobDefinitionEntity, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Navigation properties to children and owned settings, without file details.
        /// </summary>
        public abstract IEnumerable<string> NonParentNavigationPropertyNamesWithoutFileDetail { get; }

        public virtual IEnumerable<string> NonParentNavigationPropertyNamesWithFileDetail
        {
            get { return this.NonParentNavigationPropertyNamesWithoutFileDetail; }
        }

        /// <summary>
        /// Navigation properties to the parents; a deep copy without parent leaves them empty.
        /// </summary>
        protected abstract IEnumerable<string> ParentNavigationPropertyNames { get; }

        public void CallOnObjectGraph(Action<ILantavoJobDefinitionEntity> action)
        {
            this.CallOnObjectGraph(action, null, null, null);
        }

        public void CallOnObjectGraph(Action<ILantavoJobDefinitionEntity> action, Func<ILantavoJobDefinitionEntity, bool> predicate, Action<object> actionOnObject, Func<object, bool> excludeObject)
        {
            var visited = new HashSet<object>(LantavoReferenceComparer.Instance);
            this.Walk(this, visited, action, predicate, actionOnObject, excludeObject);
        }

        /// <summary>
        /// Objects that the navigation properties named by <see cref="NonParentNavigationPropertyNamesWithFileDetail"/> refer to;
        /// collections are enumerated.
        /// </summary>
        public IEnumerable<object> GetNavigationObjects()
        {
            foreach (var name in this.NonParentNavigationPropertyNamesWithFileDetail)
            {
                var value = this.GetType().GetProperty(name)?.GetValue(this);
                var collection = value as IEnumerable;
                if (collection != null && !(value is string))
                {
                    foreach (var item in collection.Cast<object>().ToList())
                    {
                        if (item != null) yield return item;
                    }
                }
                else if (value != null)
                {
                    yield return value;
                }
            }
        }

        /// <summary>
        /// The providers the entity resolves presets and validations with; not part of the contract.
        /// </summary>
        public ILantavoProviders Providers { get; set; }

        /// <summary>
        /// Gives the providers to this entity and every entity below it.
        /// </summary>
        public void SetProvidersRecursively(ILantavoProviders providers)
        {
            this.CallOnObjectGraph(x => ((LantavoJobDefinitionEntityBase)x).SetProviders(providers));
        }

        /// <summary>
        /// Completes this entity and every entity below it after it arrived or was created (e.g. checks
        /// values with the providers); call it after <see cref="SetProvidersRecursively"/>.
        /// </summary>
        public void InitializeManuallyRecursively()
        {
            this.CallOnObjectGraph(x => ((LantavoJobDefinitionEntityBase)x).InitializeManually());
        }

        protected virtual void SetProviders(ILantavoProviders providers)
        {
            this.Providers = providers;
        }

        protected virtual void InitializeManually()
        {
        }

        public void FixTemporaryIdsOnObjectGraph()
        {
            this.CallOnObjectGraph(null, null, FixTemporaryId, null);
        }

        protected T DeepCloneWithoutParent<T>() where T : LantavoJobDefinitionEntityBase
        {
            var parents = this.ParentNavigationPropertyNames.Select(x => this.GetType().GetProperty(x)).ToList();
            var values = parents.Select(x => x.GetValue(this)).ToList();
            lock (this)
            {
                try
                {
                    parents.ForEach(x => x.SetValue(this, null));
                    return LantavoDataContractCloner.Clone((T)this);
                }
                finally
                {
                    for (int i = 0; i < parents.Count; i++) parents[i].SetValue(this, values[i]);
                }
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void SetProperty<T>(ref T field, T value, string propertyName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                this.OnPropertyChanged(propertyName);
            }
        }

        private void Walk(object obj, HashSet<object> visited, Action<ILantavoJobDefinitionEntity> action, Func<ILantavoJobDefinitionEntity, bool> predicate, Action<object> actionOnObject, Func<object, bool> excludeObject)
        {
            if (obj == null || !visited.Add(obj) || (excludeObject != null && excludeObject(obj)))
            {
                return;
            }

            var entity = obj as LantavoJobDefinitionEntityBase;
            if (entity != null && action != null && (predicate == null || predicate(entity)))
            {
                action(entity);
            }

            actionOnObject?.Invoke(obj);
            if (entity != null)
            {
                foreach (var child in entity.GetNavigationObjects())
                {
                    this.Walk(child, visited, action, predicate, actionOnObject, excludeObject);
                }
            }
        }

        private static void FixTemporaryId(object obj)
        {
            var id = obj.GetType().GetProperty("Id");
            if (id != null && id.PropertyType == typeof(long) && id.CanWrite)
            {
                id.SetValue(obj, LantavoIdGenerator.FixTemporary((long)id.GetValue(obj)));
            }
        }

        private sealed class LantavoReferenceComparer : IEqualityComparer<object>
        {
            public static readonly LantavoReferenceComparer Instance = new LantavoReferenceComparer();

            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}

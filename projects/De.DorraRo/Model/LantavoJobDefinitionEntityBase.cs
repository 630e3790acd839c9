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

        public void ValueEqualizeTo(object other, Action<object> onRemoved)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));
            if (other.GetType() != this.GetType())
                throw new ArgumentException(string.Format("A {0} cannot be equalized to a {1}.", this.GetType().Name, other.GetType().Name), nameof(other));
            EqualizeValues(this, other, onRemoved, new HashSet<object>(LantavoReferenceComparer.Instance));
        }

        /// <summary>
        /// Takes over the content of <paramref name="source"/> (an entity of the same type) as the mode says; with
        /// <paramref name="forceUseBackAndForth"/> a copy of it is taken over, so that no object is shared with it.
        /// </summary>
        public void CopyContentFrom(LantavoJobDefinitionEntityBase source, LantavoCopyContentMode copyMode = LantavoCopyContentMode.Full, bool forceUseBackAndForth = false)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (source.GetType() != this.GetType())
                throw new ArgumentException(string.Format("A {0} cannot take the content of a {1}.", this.GetType().Name, source.GetType().Name), nameof(source));

            var content = forceUseBackAndForth ? (LantavoJobDefinitionEntityBase)source.GetType().GetMethod("DeepCloneWithoutParent", Type.EmptyTypes).Invoke(source, null) : source;
            var idProperty = this.GetType().GetProperty("Id");
            var ownId = idProperty?.GetValue(this);
            if (copyMode == LantavoCopyContentMode.KeepNonRelatedPropertiesAndRelationships)
            {
                var relations = new HashSet<string>(this.NonParentNavigationPropertyNamesWithFileDetail.Concat(this.ParentNavigationPropertyNames)) { "Id" };
                foreach (var property in this.GetType().GetProperties().Where(x => x.CanRead && x.CanWrite && x.GetIndexParameters().Length == 0
                                                                                && !relations.Contains(x.Name) && Attribute.IsDefined(x, typeof(DataMemberAttribute))))
                {
                    property.SetValue(this, property.GetValue(content));
                }
                return;
            }

            EqualizeValues(this, content, null, new HashSet<object>(LantavoReferenceComparer.Instance));
            if (copyMode == LantavoCopyContentMode.IgnoreStorage)
                idProperty?.SetValue(this, ownId);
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
            foreach (var child in entity != null ? entity.GetNavigationObjects() : GetOwnedObjects(obj))
            {
                this.Walk(child, visited, action, predicate, actionOnObject, excludeObject);
            }
        }

        /// <summary>
        /// Copies the data members of <paramref name="source"/> into <paramref name="target"/> (parents left out):
        /// values and objects without ID are taken over, objects with ID (children, owned settings) are matched by ID.
        /// The file details are shared, not owned: the reference is taken over.
        /// </summary>
        private static void EqualizeValues(object target, object source, Action<object> onRemoved, HashSet<object> visited)
        {
            if (!visited.Add(target))
            {
                return;
            }

            var entity = target as LantavoJobDefinitionEntityBase;
            var parents = entity?.ParentNavigationPropertyNames.ToList() ?? new List<string>();
            var owned = entity?.NonParentNavigationPropertyNamesWithoutFileDetail.ToList();
            foreach (var property in target.GetType().GetProperties())
            {
                if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length != 0 || parents.Contains(property.Name)
                    || !Attribute.IsDefined(property, typeof(DataMemberAttribute)))
                {
                    continue;
                }

                var targetValue = property.GetValue(target);
                var sourceValue = property.GetValue(source);
                var targetList = targetValue as IList;
                if (targetList != null && !(targetValue is Array))
                {
                    EqualizeList(targetList, sourceValue as IEnumerable, onRemoved, visited);
                }
                else if (targetValue != null && sourceValue != null && HasId(targetValue) && (owned == null || owned.Contains(property.Name))
                    && targetValue.GetType() == sourceValue.GetType() && Equals(GetId(targetValue), GetId(sourceValue)))
                {
                    EqualizeValues(targetValue, sourceValue, onRemoved, visited);
                }
                else if (!Equals(targetValue, sourceValue))
                {
                    if (targetValue != null && HasId(targetValue) && (owned == null || owned.Contains(property.Name)))
                    {
                        onRemoved?.Invoke(targetValue);
                    }

                    property.SetValue(target, sourceValue);
                }
            }
        }

        private static void EqualizeList(IList target, IEnumerable source, Action<object> onRemoved, HashSet<object> visited)
        {
            var sourceItems = source?.Cast<object>().Where(x => x != null).ToList() ?? new List<object>();
            if (!target.Cast<object>().Concat(sourceItems).All(HasId))
            {
                target.Clear();
                sourceItems.ForEach(x => target.Add(x));
                return;
            }

            foreach (var item in target.Cast<object>().ToList())
            {
                var sourceItem = sourceItems.FirstOrDefault(x => x.GetType() == item.GetType() && Equals(GetId(x), GetId(item)));
                if (sourceItem == null)
                {
                    target.Remove(item);
                    onRemoved?.Invoke(item);
                }
                else
                {
                    EqualizeValues(item, sourceItem, onRemoved, visited);
                }
            }

            foreach (var sourceItem in sourceItems.Where(x => !target.Cast<object>().Any(y => y.GetType() == x.GetType() && Equals(GetId(y), GetId(x)))))
            {
                target.Add(sourceItem);
            }
        }

        /// <summary>
        /// The objects with ID that an owned object (a setting) holds in its data members, collections enumerated.
        /// </summary>
        private static IEnumerable<object> GetOwnedObjects(object obj)
        {
            foreach (var property in obj.GetType().GetProperties().Where(x => x.CanRead && x.GetIndexParameters().Length == 0 && Attribute.IsDefined(x, typeof(DataMemberAttribute))))
            {
                var value = property.GetValue(obj);
                var collection = value as IEnumerable;
                var items = collection != null && !(value is string) ? collection.Cast<object>().ToList() : new List<object> { value };
                foreach (var item in items.Where(HasId))
                {
                    yield return item;
                }
            }
        }

        private static bool HasId(object obj)
        {
            return obj != null && !(obj is string) && obj.GetType().GetProperty("Id") != null;
        }

        private static object GetId(object obj)
        {
            return obj.GetType().GetProperty("Id").GetValue(obj);
        }

        private static void FixTemporaryId(object obj)
        {
            var id = obj.GetType().GetProperty("Id");
            if (id != null && id.PropertyType == typeof(long) && id.CanWrite)
            {
                id.SetValue(obj, LantavoIdGenerator.FixTemporary((long)id.GetValue(obj)));
            }

            FillMissingValues(obj, 0);
        }

        /// <summary>
        /// Values without ID (sizes, rectangles, identifiers) and complex types (scaling, placement, output settings) are
        /// stored as part of their owner and cannot be missing there: a missing one is stored as its default.
        /// </summary>
        private static void FillMissingValues(object obj, int depth)
        {
            foreach (var property in obj.GetType().GetProperties().Where(x => x.CanRead && x.CanWrite && x.GetIndexParameters().Length == 0
                && Attribute.IsDefined(x, typeof(DataMemberAttribute)) && x.PropertyType.IsClass && !x.PropertyType.IsAbstract && x.PropertyType != typeof(string)
                && !typeof(IEnumerable).IsAssignableFrom(x.PropertyType) && (x.PropertyType.GetProperty("Id") == null || Attribute.IsDefined(x.PropertyType, typeof(System.ComponentModel.DataAnnotations.Schema.ComplexTypeAttribute)))
                && x.PropertyType.GetConstructor(Type.EmptyTypes) != null))
            {
                if (property.GetValue(obj) == null)
                {
                    property.SetValue(obj, Activator.CreateInstance(property.PropertyType));
                }

                if (depth < 8)
                {
                    FillMissingValues(property.GetValue(obj), depth + 1);
                }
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

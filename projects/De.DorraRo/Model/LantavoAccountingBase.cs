namespace De.DorraRo.Model
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;

    /// <summary>
    /// Base of the user accounting entries. Activity and deletion are kept as time stamps (the
    /// stored columns); <see cref="IsActive"/> and <see cref="IsDeleted"/> are read from them.
    /// </summary>
    [DataContract(IsReference = true)]
    public abstract class LantavoAccountingBase : ILantavoAccountingItem
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public DateTime? DeactivatedAt { get; set; }

        [DataMember]
        public DateTime? DeletedAt { get; set; }

        /// <summary>
        /// Gets or sets whether the entry is active; false while <see cref="DeactivatedAt"/> is set.
        /// </summary>
        public bool IsActive
        {
            get { return !this.DeactivatedAt.HasValue; }
            set { if (value) { this.DeactivatedAt = null; } else if (!this.DeactivatedAt.HasValue) { this.DeactivatedAt = DateTime.UtcNow; } }
        }

        /// <summary>
        /// Gets or sets whether the entry is deleted; true while <see cref="DeletedAt"/> is set.
        /// </summary>
        public bool IsDeleted
        {
            get { return this.DeletedAt.HasValue; }
            set { if (!value) { this.DeletedAt = null; } else if (!this.DeletedAt.HasValue) { this.DeletedAt = DateTime.UtcNow; } }
        }

        /// <summary>
        /// Copies the stored values of <paramref name="other"/> into this entry.
        /// </summary>
        /// <param name="other">The entry to copy from (same type).</param>
        /// <param name="excludeReferences">true keeps the referenced entries (roles, features, tag) of this entry.</param>
        /// <param name="excludeId">true keeps the id of this entry.</param>
        /// <param name="excludedProperties">Names of further properties that are not copied.</param>
        /// <returns>true if any value changed.</returns>
        protected bool CopyContentFromBase(LantavoAccountingBase other, bool excludeReferences, bool excludeId, string[] excludedProperties)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            var changed = false;
            foreach (var property in GetContentProperties(this.GetType()))
            {
                if ((excludeId && property.Name == nameof(this.Id)) || (excludedProperties != null && excludedProperties.Contains(property.Name)))
                {
                    continue;
                }

                var value = property.GetValue(other);
                if (IsReference(property))
                {
                    if (excludeReferences)
                    {
                        continue;
                    }

                    var list = property.GetValue(this) as IList;
                    if (list != null)
                    {
                        var items = ((IEnumerable)value ?? new object[0]).Cast<object>().ToList();
                        changed |= !ReferencesEqual(list, items);
                        list.Clear();
                        items.ForEach(x => list.Add(x));
                        continue;
                    }
                }

                if (!ValueEquals(property.GetValue(this), value))
                {
                    property.SetValue(this, value);
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// Compares the stored values (referenced lists by the ids of their entries) with those of <paramref name="other"/>.
        /// </summary>
        public bool ContentEquals(LantavoAccountingBase other)
        {
            return other != null && other.GetType() == this.GetType() && GetContentProperties(this.GetType()).All(p =>
                !IsReference(p) ? ValueEquals(p.GetValue(this), p.GetValue(other))
                    : !(p.GetValue(this) is IEnumerable) || ReferencesEqual((IEnumerable)p.GetValue(this), (IEnumerable)p.GetValue(other) ?? new object[0]));
        }

        public override string ToString()
        {
            return this.GetType().Name + " " + this.Id + " '" + this.DisplayName + "'";
        }

        private static IEnumerable<PropertyInfo> GetContentProperties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && p.IsDefined(typeof(DataMemberAttribute), true)
                    && (p.CanWrite || typeof(IList).IsAssignableFrom(p.PropertyType)));
        }

        private static bool IsReference(PropertyInfo property)
        {
            var type = property.PropertyType;
            return !type.IsValueType && type != typeof(string) && type != typeof(byte[]);
        }

        private static bool ReferencesEqual(IEnumerable first, IEnumerable second)
        {
            return first.Cast<ILantavoAccountingItem>().Select(x => x.Id).SequenceEqual(second.Cast<ILantavoAccountingItem>().Select(x => x.Id));
        }

        private static bool ValueEquals(object first, object second)
        {
            if (first is byte[] && second is byte[])
            {
                return ((byte[])first).SequenceEqual((byte[])second);
            }

            return Equals(first, second);
        }
    }
}

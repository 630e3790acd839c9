using System;
using System.Runtime.Serialization;
using De.DorraRo.Model;

namespace De.DorraRo
{
    /// <summary>
    /// One entry of an activation list ("active_" file): whether the list entry with this id is
    /// active and where it is ordered.
    /// </summary>
    [DataContract]
    public class LantavoHelperIdActive
    {
        public LantavoHelperIdActive()
        {
        }

        public LantavoHelperIdActive(int id, bool isActive, int order)
            : this(id, isActive, order, null)
        {
        }

        public LantavoHelperIdActive(int id, bool isActive, int order, string uniqueName)
        {
            this.Id = id;
            this.IsActive = isActive;
            this.Order = order;
            this.UniqueName = uniqueName;
        }

        public LantavoHelperIdActive(LantavoHelperIdActive other)
        {
            this.CopyFrom(other);
        }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public bool IsActive { get; set; }

        [DataMember]
        public int Order { get; set; }

        [DataMember]
        public string UniqueName { get; set; }

        /// <summary>
        /// The activation entry of a list entry.
        /// </summary>
        public static LantavoHelperIdActive FromListEntry<T>(T listEntry) where T : ILantavoListEntry
        {
            if (listEntry == null)
                throw new ArgumentNullException(nameof(listEntry));
            return new LantavoHelperIdActive(listEntry.Id, listEntry.IsActive, listEntry.Order);
        }

        public void CopyFrom(LantavoHelperIdActive other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));
            this.Id = other.Id;
            this.IsActive = other.IsActive;
            this.Order = other.Order;
            this.UniqueName = other.UniqueName;
        }

        public bool IsEqualTo(LantavoHelperIdActive other)
        {
            return other != null
                && this.Id == other.Id
                && this.IsActive == other.IsActive
                && this.Order == other.Order
                && string.Equals(this.UniqueName, other.UniqueName, StringComparison.OrdinalIgnoreCase);
        }
    }
}

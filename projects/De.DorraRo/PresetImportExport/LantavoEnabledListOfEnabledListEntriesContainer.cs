namespace De.DorraRo.PresetImportExport
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The list entries of a preset import or export, one container per entry type, each of which
    /// (and each entry of which) the user can leave out.
    /// </summary>
    [DataContract]
    public class LantavoEnabledListOfEnabledListEntriesContainer
    {
        public LantavoEnabledListOfEnabledListEntriesContainer()
        {
            this.Entries = new List<LantavoEnabledListEntriesContainer>();
        }

        [DataMember]
        public List<LantavoEnabledListEntriesContainer> Entries { get; set; }

        public int Count
        {
            get { return this.Entries.Count; }
        }

        public void Add(LantavoEnabledListEntriesContainer container)
        {
            this.Entries.Add(container);
        }

        public void Clear()
        {
            this.Entries.Clear();
        }

        /// <summary>
        /// Replaces the content by the containers of a file that pass the filter, every entry
        /// enabled.
        /// </summary>
        public void UpdateFrom(LantavoListOfListEntriesContainer other, Func<LantavoListEntriesContainer, bool> filter)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));
            this.Clear();
            foreach (var container in other.Entries.Where(filter ?? (x => true)))
            {
                this.Add(new LantavoEnabledListEntriesContainer(container));
            }
        }
    }
}

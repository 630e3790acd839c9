namespace De.DorraRo.PresetImportExport
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    using De.DorraRo.Model;

    /// <summary>
    /// The list entries of one type (named by <see cref="FullName"/>), each of which the user can
    /// leave out of an import or export; the whole list can be left out, too.
    /// </summary>
    [DataContract]
    public class LantavoEnabledListEntriesContainer
    {
        public LantavoEnabledListEntriesContainer()
        {
            this.Entries = new List<LantavoEnabledListEntry>();
            this.IsEnabled = true;
        }

        public LantavoEnabledListEntriesContainer(Type entryType)
            : this()
        {
            if (entryType == null)
                throw new ArgumentNullException(nameof(entryType));
            this.FullName = entryType.FullName;
        }

        /// <summary>
        /// Takes over the entries of a container, all enabled.
        /// </summary>
        public LantavoEnabledListEntriesContainer(LantavoListEntriesContainer container)
            : this()
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));
            this.FullName = container.FullName;
            this.Add(container.Entries);
            this.Resources = container.Resources;
        }

        [DataMember]
        public string FullName { get; set; }

        [DataMember]
        public bool IsEnabled { get; set; }

        [DataMember]
        public List<LantavoEnabledListEntry> Entries { get; set; }

        [DataMember]
        public List<LantavoBinaryEntryContainer> Resources { get; set; }

        /// <summary>
        /// Adds the entries, enabled.
        /// </summary>
        public void Add(IEnumerable<ILantavoListEntry> entries)
        {
            this.Entries.AddRange(entries.Select(x => new LantavoEnabledListEntry(x)));
        }

        /// <summary>
        /// A container of the enabled entries only.
        /// </summary>
        public LantavoListEntriesContainer ToListEntriesContainer()
        {
            var container = new LantavoListEntriesContainer { FullName = this.FullName, Resources = this.Resources };
            container.Add(this.Entries.Where(x => x.IsEnabled).Select(x => x.ListEntry));
            return container;
        }
    }
}

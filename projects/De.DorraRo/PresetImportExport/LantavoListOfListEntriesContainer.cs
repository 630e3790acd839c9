namespace De.DorraRo.PresetImportExport
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The content of a preset export file: a header and the list entries, one container per
    /// entry type.
    /// </summary>
    [DataContract]
    public class LantavoListOfListEntriesContainer
    {
        /// <summary>
        /// The version of the file layout that is written and read.
        /// </summary>
        public const string CurrentHeaderVersion = "1";

        public LantavoListOfListEntriesContainer()
        {
            this.Header = new LantavoHeader { HeaderVersion = CurrentHeaderVersion };
            this.Entries = new List<LantavoListEntriesContainer>();
        }

        /// <summary>
        /// Takes over the enabled entries of the enabled containers.
        /// </summary>
        public LantavoListOfListEntriesContainer(LantavoEnabledListOfEnabledListEntriesContainer enabledContainer)
            : this()
        {
            if (enabledContainer == null)
                throw new ArgumentNullException(nameof(enabledContainer));
            foreach (var container in enabledContainer.Entries.Where(x => x.IsEnabled))
            {
                this.Add(container.ToListEntriesContainer());
            }
        }

        [DataMember]
        public LantavoHeader Header { get; set; }

        [DataMember]
        public List<LantavoListEntriesContainer> Entries { get; set; }

        public int Count
        {
            get { return this.Entries.Count; }
        }

        public void Add(LantavoListEntriesContainer container)
        {
            this.Entries.Add(container);
        }

        public void Clear()
        {
            this.Entries.Clear();
        }

        /// <summary>
        /// Replaces the content by the containers of another list that pass the filter.
        /// </summary>
        public void UpdateFrom(LantavoListOfListEntriesContainer other, Func<LantavoListEntriesContainer, bool> filter)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));
            this.Clear();
            foreach (var container in other.Entries.Where(filter ?? (x => true)))
            {
                this.Add(container);
            }
        }
    }
}

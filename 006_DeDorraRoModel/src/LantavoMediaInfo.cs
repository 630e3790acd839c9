namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// A medium with its versions, as a media file describes it.
    /// </summary>
    [DataContract]
    public class LantavoMediaInfo
    {
        [DataMember]
        public long MediaId { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string LocalizationKey { get; set; }

        [DataMember]
        public string PhysicalPath { get; set; }

        [DataMember]
        public LantavoMediaCreator Creator { get; set; }

        [DataMember]
        public bool IsFavorite { get; set; }

        [DataMember]
        public int Order { get; set; }

        [DataMember]
        public List<int> UserTags { get; set; }

        [DataMember]
        public Collection<LantavoMediaInfoVersion> MediaInfoVersions { get; set; }

        /// <summary>
        /// The version in use: the one with the highest id, null without versions.
        /// </summary>
        public LantavoMediaInfoVersion ActiveMediaInfoVersion()
        {
            return this.MediaInfoVersions?.OrderByDescending(x => x.Id).FirstOrDefault();
        }

        /// <summary>
        /// A copy that shares no object with this medium; <paramref name="knownTypes"/> are the
        /// printer-specific types it may hold.
        /// </summary>
        public LantavoMediaInfo DeepClone(IEnumerable<Type> knownTypes)
        {
            var serializer = new DataContractSerializer(typeof(LantavoMediaInfo), knownTypes ?? Enumerable.Empty<Type>());
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, this);
                stream.Position = 0;
                return (LantavoMediaInfo)serializer.ReadObject(stream);
            }
        }
    }
}

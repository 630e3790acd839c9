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
        public LantavoMediaInfo()
        {
            this.Header = new LantavoHeader();
        }

        /// <summary>
        /// The header of the media file (file name, version, creation date).
        /// </summary>
        [DataMember]
        public LantavoHeader Header { get; set; }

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
        public List<int> SystemTags { get; set; }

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
        /// Takes over the identity, naming and tags of <paramref name="other"/>, and the naming of its
        /// versions with the same id; the settings of this medium stay.
        /// </summary>
        public void Merge(LantavoMediaInfo other)
        {
            if (other == null)
            {
                return;
            }

            this.MediaId = other.MediaId;
            this.DisplayName = other.DisplayName;
            this.LocalizationKey = other.LocalizationKey;
            this.Creator = other.Creator;
            this.IsFavorite = other.IsFavorite;
            this.Order = other.Order;
            this.UserTags = other.UserTags != null ? new List<int>(other.UserTags) : this.UserTags;
            this.SystemTags = other.SystemTags != null ? new List<int>(other.SystemTags) : this.SystemTags;
            this.Header = other.Header ?? this.Header;
            foreach (var version in this.MediaInfoVersions ?? Enumerable.Empty<LantavoMediaInfoVersion>())
            {
                var otherVersion = other.MediaInfoVersions?.FirstOrDefault(x => x.Id == version.Id);
                if (otherVersion != null)
                {
                    version.DisplayName = otherVersion.DisplayName;
                    version.LocalizationKey = otherVersion.LocalizationKey;
                }
            }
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

namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The identifying part of a medium for one colorant set, as lists and clients need it.
    /// </summary>
    [DataContract]
    public class LantavoMediaInfoSubset
    {
        [DataMember]
        public LantavoMediaIdentifier Identifier { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public LantavoMediaType MediaType { get; set; }

        [DataMember]
        public LantavoMediaCreator Creator { get; set; }

        [DataMember]
        public bool IsFavorite { get; set; }

        [DataMember]
        public bool IsLoaded { get; set; }

        [DataMember]
        public int Order { get; set; }

        [DataMember]
        public string PhysicalPath { get; set; }

        [DataMember]
        public List<int> SystemTagIds { get; set; }

        [DataMember]
        public List<int> UserTagIds { get; set; }

        [DataMember]
        public List<LantavoPrintModeSubset> PrintModeSubsets { get; set; }

        /// <summary>
        /// One subset for each colorant compatibility of the active version of <paramref name="mediaInfo"/>.
        /// </summary>
        public static IEnumerable<LantavoMediaInfoSubset> CreateMediaInfoSubsets(LantavoMediaInfo mediaInfo, string physicalPath, int mediaGroupId)
        {
            if (mediaInfo == null)
            {
                throw new ArgumentNullException("mediaInfo");
            }

            var version = mediaInfo.ActiveMediaInfoVersion();
            var compatibilities = version?.MediaColorantCompatibilities ?? Enumerable.Empty<LantavoMediaColorantCompatibility>();
            return compatibilities.Select(compatibility => new LantavoMediaInfoSubset
            {
                Identifier = new LantavoMediaIdentifier
                {
                    MediaGroupId = mediaGroupId,
                    MediaId = mediaInfo.MediaId,
                    MediaVersionId = version.Id,
                    ColorantType = compatibility.ColorantTypes
                },
                DisplayName = mediaInfo.DisplayName,
                MediaType = version.MediaType,
                Creator = mediaInfo.Creator,
                IsFavorite = mediaInfo.IsFavorite,
                Order = mediaInfo.Order,
                PhysicalPath = physicalPath,
                SystemTagIds = new List<int>(),
                UserTagIds = new List<int>(mediaInfo.UserTags ?? new List<int>()),
                PrintModeSubsets = (compatibility.PrintModes ?? Enumerable.Empty<LantavoPrintMode>()).SelectMany(
                    printMode => (printMode.PrintModeVersions ?? Enumerable.Empty<LantavoPrintModeVersion>()).Select(
                        printModeVersion => new LantavoPrintModeSubset
                        {
                            Identifier = new LantavoPrintModeIdentifier { PrintModeId = printMode.Id, PrintModeVersionId = printModeVersion.Id },
                            DisplayName = printMode.DisplayName,
                            SystemTagIds = new List<int>(printMode.SystemTags ?? new List<int>()),
                            UserTagIds = new List<int>(printMode.UserTags ?? new List<int>())
                        })).ToList()
            }).ToList();
        }
    }
}

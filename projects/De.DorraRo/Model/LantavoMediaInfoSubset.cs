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
        /// The path of the media file.
        /// </summary>
        public string MediaXmlPath
        {
            get { return this.PhysicalPath; }
        }

        /// <summary>
        /// A copy of this subset that offers each print mode also once per print-mode tag it carries
        /// (identified by tag id and tag type), so a job can choose a print mode by its tag.
        /// </summary>
        public LantavoMediaInfoSubset CreateNewSubsetWithVirtualizedPrintModes(IEnumerable<LantavoPrintModeTag> printModeTags)
        {
            var result = (LantavoMediaInfoSubset)this.MemberwiseClone();
            var tags = (printModeTags ?? Enumerable.Empty<LantavoPrintModeTag>()).ToList();
            result.PrintModeSubsets = new List<LantavoPrintModeSubset>();
            foreach (var printMode in this.PrintModeSubsets ?? Enumerable.Empty<LantavoPrintModeSubset>())
            {
                result.PrintModeSubsets.Add(printMode);
                var tagged = tags.Where(x => printMode.SystemTagIds?.Contains(x.Id) ?? false).Select(x => Tuple.Create(x, LantavoTagType.SystemTag))
                    .Concat(tags.Where(x => printMode.UserTagIds?.Contains(x.Id) ?? false).Select(x => Tuple.Create(x, LantavoTagType.UserTag)));
                foreach (var tag in tagged)
                {
                    result.PrintModeSubsets.Add(new LantavoPrintModeSubset
                    {
                        Identifier = new LantavoPrintModeIdentifier
                        {
                            PrintModeId = printMode.Identifier.PrintModeId,
                            PrintModeVersionId = printMode.Identifier.PrintModeVersionId,
                            TagId = tag.Item1.Id,
                            TagType = tag.Item2
                        },
                        DisplayName = tag.Item1.DisplayName,
                        SystemTagIds = printMode.SystemTagIds,
                        UserTagIds = printMode.UserTagIds
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// One subset for each colorant compatibility of the active version of <paramref name="mediaInfo"/>.
        /// </summary>
        public static IEnumerable<LantavoMediaInfoSubset> CreateMediaInfoSubsets(LantavoMediaInfo mediaInfo, string physicalPath, long mediaGroupId)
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
                    MediaGroupId = (int)mediaGroupId,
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
                SystemTagIds = new List<int>(mediaInfo.SystemTags ?? new List<int>()),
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

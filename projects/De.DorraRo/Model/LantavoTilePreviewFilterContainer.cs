using System.Linq;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Everything a tiled preview of a job file is filtered with: colour mode, print and scan
    /// quality, HP-GL and PostScript rendering, stamp, scanner profile and scaling.
    /// </summary>
    [DataContract]
    public class LantavoTilePreviewFilterContainer
    {
        [DataMember]
        public LantavoJobFile JobFile { get; set; }

        [DataMember]
        public LantavoColorMode ColorMode { get; set; }

        [DataMember]
        public LantavoPrintQualitySetting PrintQualitySetting { get; set; }

        [DataMember]
        public LantavoScanQualitySetting ScanQualitySetting { get; set; }

        [DataMember]
        public LantavoHpglSetting HpglSetting { get; set; }

        [DataMember]
        public LantavoPsSetting PsSetting { get; set; }

        /// <summary>
        /// The stamp shown in the preview; when it is missing, the stamp preset <see cref="StampId"/>.
        /// </summary>
        [DataMember]
        public LantavoStampSetting StampSetting { get; set; }

        [DataMember]
        public int StampId { get; set; }

        /// <summary>
        /// The ICC profile of the scanner the file was scanned with.
        /// </summary>
        [DataMember]
        public string ScannerIcc { get; set; }

        [DataMember]
        public double Scaling { get; set; } = 1.0;

        /// <summary>
        /// The stamp to draw into the preview: a copy of the stamp setting (or of the active stamp
        /// preset <see cref="StampId"/>) with its image resolved to a full path; null for no stamp.
        /// </summary>
        public LantavoStampSetting AdjustStampForPreview(ILantavoStampPresetProvider stampPresetProvider)
        {
            LantavoStampSetting stampSetting = this.StampSetting;
            if (stampSetting == null)
            {
                stampSetting = stampPresetProvider?.ActiveListEntries.FirstOrDefault(x => x.Id == this.StampId)?.Setting;
            }

            if (stampSetting == null)
            {
                return null;
            }

            var previewStamp = new LantavoStampSetting(stampSetting);
            if (stampPresetProvider != null && !string.IsNullOrEmpty(previewStamp.ImagePath))
            {
                previewStamp.ImagePath = stampPresetProvider.ResolveImagePath(previewStamp.ImagePath);
            }

            return previewStamp;
        }
    }
}

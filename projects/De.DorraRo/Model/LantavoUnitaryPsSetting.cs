using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The PostScript setting shared by all files of a job: a value is null where the files
    /// differ.
    /// </summary>
    [DataContract]
    public class LantavoUnitaryPsSetting
    {
        [DataMember]
        public bool? ApplyTransparency { get; set; }

        [DataMember]
        public LantavoPostscriptMinFeatureSize? MinFeatureSize { get; set; }

        [DataMember]
        public LantavoPostscriptMinLineWidth? MinLineWidth { get; set; }

        [DataMember]
        public bool? NoInterpolation { get; set; }

        [DataMember]
        public int? DitherPPI { get; set; }

        [DataMember]
        public int? ScreenFrequency { get; set; }

        [DataMember]
        public LantavoPostscriptDitherModeEx? DitherMode { get; set; }

        [DataMember]
        public bool? ShowAnnotations { get; set; }

        /// <summary>
        /// True when every value is shared by all files and equals the setting's value.
        /// </summary>
        public bool HasSameContent(LantavoPsSetting setting)
        {
            return setting != null
                && this.ApplyTransparency == setting.ApplyTransparency
                && this.MinFeatureSize == setting.MinFeatureSize
                && this.MinLineWidth == setting.MinLineWidth
                && this.NoInterpolation == setting.NoInterpolation
                && this.DitherPPI == setting.DitherPPI
                && this.ScreenFrequency == setting.ScreenFrequency
                && this.DitherMode == setting.DitherMode
                && this.ShowAnnotations == setting.ShowAnnotations;
        }
    }
}

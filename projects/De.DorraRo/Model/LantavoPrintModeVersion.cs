namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// One version of a print mode: resolution, planes, dithering and printer parameters.
    /// </summary>
    [DataContract]
    public class LantavoPrintModeVersion
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public int ResolutionX { get; set; }

        [DataMember]
        public int ResolutionY { get; set; }

        [DataMember]
        public int RenderDpi { get; set; }

        [DataMember]
        public int Planes { get; set; }

        [DataMember]
        public string DitherParameter { get; set; }

        [DataMember]
        public string IccFile { get; set; }

        [DataMember]
        public int ImageEnhancement { get; set; }

        [DataMember]
        public bool ImageEnhancementSpecified { get; set; }

        [DataMember]
        public string PrinterParams { get; set; }

        /// <summary>
        /// A shallow copy of this version.
        /// </summary>
        public LantavoPrintModeVersion Clone()
        {
            return (LantavoPrintModeVersion)this.MemberwiseClone();
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} ({1})", this.Id, this.DisplayName);
        }
    }
}

namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// A print mode of a medium with its versions.
    /// </summary>
    [DataContract]
    public class LantavoPrintMode
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string GraphicsMode { get; set; }

        [DataMember]
        public string QualityMode { get; set; }

        [DataMember]
        public List<int> SystemTags { get; set; }

        [DataMember]
        public List<int> UserTags { get; set; }

        [DataMember]
        public Collection<LantavoPrintModeVersion> PrintModeVersions { get; set; }

        /// <summary>
        /// A copy of this print mode without its versions.
        /// </summary>
        public LantavoPrintMode CloneWithoutColorantPrintModes()
        {
            var result = (LantavoPrintMode)this.MemberwiseClone();
            result.PrintModeVersions = null;
            return result;
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} ({1})", this.Id, this.DisplayName);
        }
    }
}

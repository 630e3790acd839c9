namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The path from a medium to one print mode version: trimmed copies of the version, compatibility and print mode on the way.
    /// </summary>
    [DataContract]
    public class LantavoMediaPrintModeVersionPath
    {
        [DataMember]
        public long MediaId { get; set; }

        [DataMember]
        public LantavoMediaInfoVersion MediaInfoVersion { get; set; }

        [DataMember]
        public LantavoMediaColorantCompatibility MediaColorantCompatibility { get; set; }

        [DataMember]
        public LantavoPrintMode PrintMode { get; set; }

        [DataMember]
        public LantavoPrintModeVersion PrintModeVersion { get; set; }
    }
}

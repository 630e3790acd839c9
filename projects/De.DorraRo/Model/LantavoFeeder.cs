namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A paper feeder of a printer.
    /// </summary>
    [DataContract]
    public class LantavoFeeder
    {
        [DataMember]
        public uint Index { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string ParameterName { get; set; }

        [DataMember]
        public LantavoFeederType Type { get; set; }

        [DataMember]
        public LantavoInstallInfoBidi Installed { get; set; }

        [DataMember]
        public LantavoLoadedMedia LoadedMedia { get; set; }

        [DataMember]
        public LantavoSizeTupleBidi MaximumSize { get; set; }

        [DataMember]
        public LantavoFeederState State { get; set; }
    }
}

namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// An extra cartridge (e.g. a maintenance cartridge) of a printer.
    /// </summary>
    [DataContract]
    public class LantavoExtraCartridge
    {
        [DataMember]
        public LantavoExtraCartridgeType Type { get; set; }

        [DataMember]
        public LantavoInstallInfoBidi Installed { get; set; }

        [DataMember]
        public LantavoCartridgeLevel Level { get; set; }

        [DataMember]
        public LantavoCartridgeState State { get; set; }
    }
}

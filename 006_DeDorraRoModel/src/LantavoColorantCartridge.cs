namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A colorant cartridge of a printer.
    /// </summary>
    [DataContract]
    public class LantavoColorantCartridge
    {
        [DataMember]
        public LantavoInstallInfoBidi Installed { get; set; }

        [DataMember]
        public LantavoCartridgeColor Color { get; set; }

        [DataMember]
        public LantavoCartridgeLevel Level { get; set; }

        [DataMember]
        public LantavoCartridgeState State { get; set; }
    }
}

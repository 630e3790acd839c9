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
        /// <summary>
        /// The position of the cartridge in the printer; notifications name cartridges by it.
        /// </summary>
        [DataMember]
        public uint Index { get; set; }

        [DataMember]
        public string Name { get; set; }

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

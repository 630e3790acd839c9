namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A waste cartridge of a printer.
    /// </summary>
    [DataContract]
    public class LantavoWasteCartridge
    {
        [DataMember]
        public LantavoInstallInfoBidi Installed { get; set; }

        [DataMember]
        public LantavoCartridgeLevel Level { get; set; }
    }
}

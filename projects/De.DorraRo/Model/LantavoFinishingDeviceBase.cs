namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A finishing device (e.g. a folder) of a printer.
    /// </summary>
    [DataContract]
    [KnownType(typeof(LantavoFolder))]
    public class LantavoFinishingDeviceBase
    {
        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public int ExitTray { get; set; }

        [DataMember]
        public LantavoInstallInfoBidi Installed { get; set; }

        [DataMember]
        public LantavoSizeTupleBidi MaximumSize { get; set; }

        [DataMember]
        public LantavoSizeTupleBidi MinimumSize { get; set; }

        [DataMember]
        public LantavoFinishingDeviceState State { get; set; }

        [DataMember]
        public LantavoHardwareProductInfo ProductInfo { get; set; }
    }
}

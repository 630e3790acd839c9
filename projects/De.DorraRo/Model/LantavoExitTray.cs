namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// An exit tray of a printer.
    /// </summary>
    [DataContract]
    public class LantavoExitTray
    {
        [DataMember]
        public int Index { get; set; }

        /// <summary>
        /// The order in which the sheets leave into this tray (first page on top or last).
        /// </summary>
        [DataMember]
        public LantavoPaperOrder PaperOrder { get; set; }

        [DataMember]
        public LantavoExitTrayLocation Location { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public LantavoInstallInfoBidi Installed { get; set; }

        [DataMember]
        public LantavoSizeTupleBidi MaximumSize { get; set; }

        [DataMember]
        public LantavoHardwareProductInfo ProductInfo { get; set; }

        [DataMember]
        public LantavoExitTrayState State { get; set; }
    }
}

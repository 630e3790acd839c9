namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Firmware of a printer.
    /// </summary>
    [DataContract]
    public class LantavoFirmwareInfo
    {
        [DataMember]
        public string Version { get; set; }
    }
}

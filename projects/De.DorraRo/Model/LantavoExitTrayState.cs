namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// State of an exit tray.
    /// </summary>
    [DataContract]
    public class LantavoExitTrayState
    {
        [DataMember]
        public LantavoPrinterErrors Errors { get; set; }
    }
}

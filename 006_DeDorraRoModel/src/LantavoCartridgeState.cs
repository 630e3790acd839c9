namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// State of a cartridge.
    /// </summary>
    [DataContract]
    public class LantavoCartridgeState
    {
        [DataMember]
        public LantavoCartridgeErrors Errors { get; set; }

        [DataMember]
        public LantavoCartridgeWarnings Warnings { get; set; }
    }
}

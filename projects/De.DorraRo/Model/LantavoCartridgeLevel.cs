namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Fill level of a cartridge.
    /// </summary>
    [DataContract]
    public class LantavoCartridgeLevel
    {
        [DataMember]
        public double Level { get; set; }

        [DataMember]
        public LantavoCartridgeUnit Unit { get; set; }
    }
}

namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// State of a feeder.
    /// </summary>
    [DataContract]
    public class LantavoFeederState
    {
        [DataMember]
        public LantavoFeederErrors Errors { get; set; }

        [DataMember]
        public LantavoFeederWarnings Warnings { get; set; }
    }
}

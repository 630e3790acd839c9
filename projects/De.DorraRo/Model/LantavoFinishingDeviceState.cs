namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// State of a finishing device.
    /// </summary>
    [DataContract]
    public class LantavoFinishingDeviceState
    {
        [DataMember]
        public LantavoFinishingDeviceErrors Errors { get; set; }
    }
}

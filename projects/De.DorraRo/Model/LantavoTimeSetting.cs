namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// The server's time, its time zone and the time zones it can be set to.
    /// </summary>
    [DataContract]
    public class LantavoTimeSetting
    {
        [DataMember]
        public DateTime CurrentTime { get; set; }

        [DataMember]
        public string CurrentTimeZoneId { get; set; }

        [DataMember]
        public List<LantavoTimeZone> TimeZones { get; set; } = new List<LantavoTimeZone>();
    }
}

namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Id of the medium loaded in a feeder.
    /// </summary>
    [DataContract]
    public class LantavoMediaIdBidi
    {
        [DataMember]
        public string MediaId { get; set; }

        /// <summary>
        /// How the value may be updated by the clients.
        /// </summary>
        [DataMember]
        public LantavoUpdateMode UpdateMode { get; set; }
    }
}

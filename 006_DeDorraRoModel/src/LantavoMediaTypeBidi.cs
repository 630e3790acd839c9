namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Type of the medium loaded in a feeder.
    /// </summary>
    [DataContract]
    public class LantavoMediaTypeBidi
    {
        [DataMember]
        public string MediaTypeDisplayName { get; set; }
    }
}

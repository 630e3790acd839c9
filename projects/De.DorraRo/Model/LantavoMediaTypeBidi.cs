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

        /// <summary>
        /// How the value may be updated by the clients.
        /// </summary>
        [DataMember]
        public LantavoUpdateMode UpdateMode { get; set; }

        /// <summary>
        /// True when <paramref name="other"/> names the same media type.
        /// </summary>
        public bool ValueEquals(LantavoMediaTypeBidi other)
        {
            return other != null && string.Equals(this.MediaTypeDisplayName, other.MediaTypeDisplayName, StringComparison.Ordinal);
        }
    }
}

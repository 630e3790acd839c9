namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A device function that is available from a firmware version on.
    /// </summary>
    [DataContract]
    public class LantavoAvailableProperty
    {
        [DataMember]
        public bool Available { get; set; }

        /// <summary>
        /// The first firmware version that offers the function; empty when every version does.
        /// </summary>
        [DataMember]
        public string MinimumFirmwareVersion { get; set; }
    }
}

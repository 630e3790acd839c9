namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A time zone the server can be set to.
    /// </summary>
    [DataContract]
    public class LantavoTimeZone
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string DisplayName { get; set; }
    }
}

namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A printer behind a Dorrelor print controller.
    /// </summary>
    [DataContract]
    public class LantavoConnectionDorrelor : LantavoConnectionBase
    {
        [DataMember]
        public string Hostname { get; set; }
    }
}

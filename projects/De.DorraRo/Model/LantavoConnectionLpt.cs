namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A printer on a parallel port.
    /// </summary>
    [DataContract]
    public class LantavoConnectionLpt : LantavoConnectionBase
    {
        [DataMember]
        public int Port { get; set; }
    }
}

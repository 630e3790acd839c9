namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A printer reached by a raw TCP/IP socket.
    /// </summary>
    [DataContract]
    public class LantavoConnectionIp : LantavoConnectionBase
    {
        [DataMember]
        public string Hostname { get; set; }

        [DataMember]
        public int Port { get; set; }
    }
}

namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A connected print service: its host, port and client ID.
    /// </summary>
    [DataContract]
    public class LantavoPrintServiceInfo
    {
        public LantavoPrintServiceInfo(string remoteHost, int remotePort, Guid clientId)
        {
            this.RemoteHost = remoteHost;
            this.RemotePort = remotePort;
            this.ClientId = clientId;
        }

        [DataMember]
        public string RemoteHost { get; set; }

        [DataMember]
        public int RemotePort { get; set; }

        [DataMember]
        public Guid ClientId { get; set; }
    }
}

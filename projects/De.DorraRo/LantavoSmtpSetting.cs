namespace De.DorraRo
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The mail server notifications and scans are sent through.
    /// </summary>
    [DataContract]
    public class LantavoSmtpSetting
    {
        [DataMember]
        public string ServerName { get; set; }

        [DataMember]
        public uint PortNumber { get; set; } = 25;

        [DataMember]
        public bool UseSsl { get; set; }

        /// <summary>
        /// The sender address of the mails.
        /// </summary>
        [DataMember]
        public string SenderName { get; set; }

        /// <summary>
        /// The account on the mail server; empty for a server that needs no log-on.
        /// </summary>
        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Whether mails can be sent: a server, a port and a sender are set.
        /// </summary>
        public bool Valid()
        {
            return !string.IsNullOrWhiteSpace(this.ServerName) && this.PortNumber > 0 && !string.IsNullOrWhiteSpace(this.SenderName);
        }
    }
}

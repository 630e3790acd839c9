namespace De.DorraRo
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// The outcome of the verification of a software update package: whether it can be installed, its
    /// version and the messages of the setup (with their localization keys).
    /// </summary>
    [DataContract]
    public class LantavoUpdatePackageStatus
    {
        public LantavoUpdatePackageStatus(bool verified, string versionNumber, List<string> alertMessages, List<string> alertMessageKeys)
        {
            this.Verified = verified;
            this.VersionNumber = versionNumber;
            this.AlertMessages = alertMessages ?? new List<string>();
            this.AlertMessageKeys = alertMessageKeys ?? new List<string>();
        }

        [DataMember]
        public bool Verified { get; private set; }

        [DataMember]
        public string VersionNumber { get; private set; }

        [DataMember]
        public List<string> AlertMessages { get; private set; }

        [DataMember]
        public List<string> AlertMessageKeys { get; private set; }
    }
}

namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// System settings that only the server's configuration file sets; clients read them.
    /// </summary>
    [DataContract]
    public class LantavoSystemSettingStatic
    {
        /// <summary>
        /// The format a secure-printing PIN must have.
        /// </summary>
        [DataMember]
        public string PinFormat { get; set; } = string.Empty;

        [DataMember]
        public string CardReaderName { get; set; } = string.Empty;

        /// <summary>
        /// How the card reader's identifier is read from a card.
        /// </summary>
        [DataMember]
        public int CardReaderIdentifierMode { get; set; }

        /// <summary>
        /// Whether jobs of unauthenticated owners wait until a user of the owner's name logs on at the panel.
        /// </summary>
        [DataMember]
        public bool SetSecurePrintingModeToRequireUserForUnauthenticatedUser { get; set; }
    }
}

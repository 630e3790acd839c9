using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// How a print job is secured until it is released at the printer.
    /// </summary>
    [DataContract]
    public enum LantavoSecurePrintingMode
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        User = 1,
        [EnumMember]
        PinFurIndex = 2,
        [EnumMember]
        Token = 3,
        [EnumMember]
        Automatic = 4,
        /// <summary>
        /// The client's name for the unsecured mode it allows while secured printing is not enforced.
        /// </summary>
        [EnumMember]
        Anonymous = None,
        [EnumMember]
        ManualUser = 6,
        [EnumMember]
        CentrallyTriggeredIfSet = 7,
        [EnumMember]
        Secured = 8,
        /// <summary>
        /// The client's name for an unsecured job.
        /// </summary>
        [EnumMember]
        Off = None,
        /// <summary>
        /// The client's name for an unsecured job.
        /// </summary>
        [EnumMember]
        NotSecured = None,
        /// <summary>
        /// The job manager's name for a job released by its security token.
        /// </summary>
        [EnumMember]
        WithSecurityToken = Token,
    }
}

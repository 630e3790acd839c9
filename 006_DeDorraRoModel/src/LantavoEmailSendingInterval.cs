using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// How often a metered report is sent.
    /// </summary>
    [DataContract]
    public enum LantavoEmailSendingInterval
    {
        [EnumMember]
        Daily = 0,
        [EnumMember]
        Weekly = 1,
        [EnumMember]
        Monthly = 2,
        [EnumMember]
        Quarterly = 3,
        [EnumMember]
        Yearly = 4,
    }
}

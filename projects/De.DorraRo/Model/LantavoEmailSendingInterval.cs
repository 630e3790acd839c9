namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// How often a metered notification (meter report) is sent.
    /// </summary>
    [DataContract]
    public enum LantavoEmailSendingInterval
    {
        [EnumMember]
        Daily,
        [EnumMember]
        Weekly,
        [EnumMember]
        Monthly,
    }
}

namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// How jobs for the host printer are queued.
    /// </summary>
    [DataContract]
    public enum LantavoJobQueueingMode
    {
        [EnumMember]
        Multiple = 0,

        [EnumMember]
        TransferToClusterAndBufferOnClient = 1
    }
}

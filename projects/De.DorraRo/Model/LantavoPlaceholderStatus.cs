using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The state of a placeholder file of a job.
    /// </summary>
    [DataContract]
    public enum LantavoPlaceholderStatus
    {
        [EnumMember]
        Adding = 0,
        [EnumMember]
        Replaced = 1,
    }
}

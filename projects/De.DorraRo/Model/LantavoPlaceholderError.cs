using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The error of a placeholder file of a job.
    /// </summary>
    [DataContract]
    public enum LantavoPlaceholderError
    {
        [EnumMember]
        NoError = 0,
    }
}

using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Where the source file of a job file is kept.
    /// </summary>
    [DataContract]
    public enum LantavoFileLocationType
    {
        /// <summary>At the server (its file pool).</summary>
        [EnumMember]
        None = 0,

        /// <summary>On the computer of the client that added it.</summary>
        [EnumMember]
        Local = 1,

        /// <summary>At a client that serves it to the server on request.</summary>
        [EnumMember]
        CClient = 2,
    }
}

using System.Runtime.Serialization;

namespace De.DorraRo
{
    /// <summary>
    /// How a scan or copy finds the size of its original and cuts its output.
    /// </summary>
    [DataContract]
    public enum LantavoCutMode
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Auto = 1,
        [EnumMember]
        AutoCut = 2,
        [EnumMember]
        Manual = 3,
        [EnumMember]
        SinglePlacement = 4,
        [EnumMember]
        ContinuousPlacement = 5,
        [EnumMember]
        Intelligent = 6,
        [EnumMember]
        Original = 7,
        [EnumMember]
        CustomSize = 8,
    }
}

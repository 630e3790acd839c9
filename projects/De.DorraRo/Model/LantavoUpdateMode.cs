namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// How a bidi value may be updated and how state is merged.
    /// </summary>
    [DataContract]
    public enum LantavoUpdateMode
    {
        [EnumMember]
        ReadOnly = 0,

        [EnumMember]
        InitiallyWriteable = 1,

        [EnumMember]
        ReplaceIfChanged = 2,

        [EnumMember]
        MergeIfChanged = 3,

        [EnumMember]
        AppendAndReplace = 4
    }
}

namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// How a stored list is updated from the delivered one.
    /// </summary>
    [DataContract]
    public enum LantavoUpdateMode
    {
        [EnumMember]
        ReadOnly,
        [EnumMember]
        InitiallyWriteable,
        [EnumMember]
        MergeIfChanged,
        [EnumMember]
        ReplaceIfChanged,
        [EnumMember]
        AppendAndReplace
    }
}

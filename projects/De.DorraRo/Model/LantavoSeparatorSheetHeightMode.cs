namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// How the height of separator sheets is chosen.
    /// </summary>
    [DataContract]
    public enum LantavoSeparatorSheetHeightMode
    {
        [EnumMember]
        Fixed,
        [EnumMember]
        Increment,
    }
}

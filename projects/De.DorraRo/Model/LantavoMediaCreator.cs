namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Who created a medium.
    /// </summary>
    [DataContract]
    public enum LantavoMediaCreator
    {
        [EnumMember]
        Printer = 0,

        [EnumMember]
        User = 1
    }
}

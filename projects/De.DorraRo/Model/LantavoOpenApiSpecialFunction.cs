namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Special functions an OpenApi printer offers.
    /// </summary>
    [DataContract]
    [Flags]
    public enum LantavoOpenApiSpecialFunction
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        SmartPrintingOnWarmUp = 1 << 0
    }
}

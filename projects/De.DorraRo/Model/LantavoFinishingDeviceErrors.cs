namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Errors a finishing device reports.
    /// </summary>
    [DataContract]
    [Flags]
    public enum LantavoFinishingDeviceErrors
    {
        [EnumMember]
        None = 0
    }
}

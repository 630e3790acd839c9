namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The reason the server announces for shutting down.
    /// </summary>
    [DataContract]
    public enum LantavoShutdownReason
    {
        [EnumMember]
        ProductUpdate,
        [EnumMember]
        ProductInvalid
    }
}

namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// One round of a multi-step (Windows) sign-in handshake: the server that handles it and,
    /// once signed in, the result.
    /// </summary>
    [DataContract]
    public class LantavoAuthenticationHandshakeContainer<T>
    {
        /// <summary>
        /// Gets or sets the id of the server side of the handshake; null starts a new one.
        /// </summary>
        [DataMember]
        public Guid? SspiServerId { get; set; }

        [DataMember]
        public T Payload { get; set; }
    }
}

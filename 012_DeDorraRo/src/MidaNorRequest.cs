namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;
    using De.DorraRo.FileSystem;

    /// <summary>
    /// A request to a mailbox module: what to do with which source and target object. Each request
    /// gets its own id, which the answer names.
    /// </summary>
    [DataContract]
    [KnownType(typeof(LantavoFileInfoBasic))]
    public class MidaNorRequest
    {
        public MidaNorRequest(MidaNorRequestType requestType, ILantavoFileInfoBasic sourceMailboxObject, ILantavoFileInfoBasic targetMailboxObject)
        {
            this.RequestId = Guid.NewGuid();
            this.RequestType = requestType;
            this.SourceMailboxObject = sourceMailboxObject;
            this.TargetMailboxObject = targetMailboxObject;
        }

        [DataMember]
        public Guid RequestId { get; private set; }

        [DataMember]
        public MidaNorRequestType RequestType { get; private set; }

        [DataMember]
        public ILantavoFileInfoBasic SourceMailboxObject { get; private set; }

        [DataMember]
        public ILantavoFileInfoBasic TargetMailboxObject { get; private set; }

        [DataMember]
        public MidaNorTestPathObject TestPathObject { get; set; }

        [DataMember]
        public Guid? CustomId { get; set; }

        /// <summary>
        /// The e-mail address a mail mailbox sends the file to.
        /// </summary>
        [DataMember]
        public string CurrentRecipientEmailAddress { get; set; }
    }
}

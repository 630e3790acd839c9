namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;
    using De.DorraRo.FileSystem;

    /// <summary>
    /// A request to a mailbox: the operation, the mailbox object it starts from and, for copies and uploads,
    /// the one it goes to.
    /// </summary>
    [DataContract]
    [KnownType(typeof(LantavoFileInfoBasic))]
    [KnownType(typeof(MidaNorObject))]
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

        /// <summary>
        /// The path to check, for <see cref="MidaNorRequestType.TestPath"/>.
        /// </summary>
        [DataMember]
        public MidaNorTestPathObject TestPathObject { get; set; }

        /// <summary>
        /// The recipient of a mailbox that sends the file by e-mail.
        /// </summary>
        [DataMember]
        public string CurrentRecipientEmailAddress { get; set; }
    }
}

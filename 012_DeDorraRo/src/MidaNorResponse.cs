namespace De.DorraRo
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The answer to a mailbox request: the objects found, whether a test succeeded or, for a path test, whether
    /// the path is taken and the free name found instead.
    /// </summary>
    [DataContract]
    public class MidaNorResponse
    {
        public MidaNorResponse(MidaNorRequestType requestType, MidaNorObject mailboxObject, int mailboxId)
            : this(requestType, new[] { mailboxObject }, mailboxId)
        {
        }

        public MidaNorResponse(MidaNorRequestType requestType, IEnumerable<MidaNorObject> mailboxObjects, int mailboxId)
        {
            this.RequestType = requestType;
            this.MailboxObjects = mailboxObjects.ToList();
            this.Success = true;
            this.MailboxId = mailboxId;
        }

        public MidaNorResponse(MidaNorRequestType requestType, bool success, int mailboxId)
        {
            this.RequestType = requestType;
            this.Success = success;
            this.MailboxId = mailboxId;
        }

        public MidaNorResponse(MidaNorRequestType requestType, bool pathExists, string freeFilePath, string namingSchema, string requestedFilePath, int namingSchemaCounter, int mailboxId)
        {
            this.RequestType = requestType;
            this.Success = pathExists;
            this.FreeFilePath = freeFilePath;
            this.NamingSchema = namingSchema;
            this.RequestedFilePath = requestedFilePath;
            this.NamingSchemaCounter = namingSchemaCounter;
            this.MailboxId = mailboxId;
        }

        [DataMember]
        public MidaNorRequestType RequestType { get; private set; }

        [DataMember]
        public int MailboxId { get; private set; }

        [DataMember]
        public List<MidaNorObject> MailboxObjects { get; private set; }

        /// <summary>
        /// Whether the test succeeded; for a path test, whether the path is taken.
        /// </summary>
        [DataMember]
        public bool Success { get; private set; }

        [DataMember]
        public string FreeFilePath { get; private set; }

        [DataMember]
        public string RequestedFilePath { get; private set; }

        [DataMember]
        public string NamingSchema { get; private set; }

        [DataMember]
        public int NamingSchemaCounter { get; private set; }
    }
}

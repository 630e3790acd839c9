namespace De.DorraRo
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The answer to a mailbox request: the objects found, whether a test succeeded, or the result
    /// of a path test (the folder path, naming schema and file name used, and the counter).
    /// </summary>
    [DataContract]
    public class MidaNorResponse
    {
        public MidaNorResponse(MidaNorRequestType requestType, MidaNorObject mailboxObject, int mailboxId)
            : this(requestType, mailboxObject == null ? new MidaNorObject[0] : new[] { mailboxObject }, mailboxId)
        {
        }

        public MidaNorResponse(MidaNorRequestType requestType, IEnumerable<MidaNorObject> mailboxObjects, int mailboxId)
        {
            this.RequestType = requestType;
            this.MailboxObjects = mailboxObjects?.ToList() ?? new List<MidaNorObject>();
            this.MailboxId = mailboxId;
            this.Succeeded = true;
        }

        public MidaNorResponse(MidaNorRequestType requestType, bool succeeded, int mailboxId)
            : this(requestType, (IEnumerable<MidaNorObject>)null, mailboxId)
        {
            this.Succeeded = succeeded;
        }

        public MidaNorResponse(MidaNorRequestType requestType, bool succeeded, string folderPath, string namingSchema, string fileName, int counter, int mailboxId)
            : this(requestType, succeeded, mailboxId)
        {
            this.FolderPath = folderPath;
            this.NamingSchema = namingSchema;
            this.FileName = fileName;
            this.Counter = counter;
        }

        [DataMember]
        public MidaNorRequestType RequestType { get; private set; }

        [DataMember]
        public List<MidaNorObject> MailboxObjects { get; private set; }

        [DataMember]
        public int MailboxId { get; private set; }

        [DataMember]
        public bool Succeeded { get; private set; }

        [DataMember]
        public string FolderPath { get; private set; }

        [DataMember]
        public string NamingSchema { get; private set; }

        [DataMember]
        public string FileName { get; private set; }

        [DataMember]
        public int Counter { get; private set; }
    }
}

namespace De.DorraRo
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The error of a mailbox operation, as it is reported to the client.
    /// </summary>
    [DataContract]
    public class MidaNorException
    {
        public MidaNorException(MidaNorExceptionType exceptionType, string message, int mailboxId)
        {
            this.ExceptionType = exceptionType;
            this.Message = message;
            this.MailboxId = mailboxId;
        }

        [DataMember]
        public MidaNorExceptionType ExceptionType { get; private set; }

        [DataMember]
        public string Message { get; private set; }

        [DataMember]
        public int MailboxId { get; private set; }
    }
}

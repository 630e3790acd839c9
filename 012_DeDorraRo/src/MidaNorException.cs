namespace De.DorraRo
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A failed mailbox request as the client is told about it: why, the message and the mailbox.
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

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} (mailbox {1}): {2}", this.ExceptionType, this.MailboxId, this.Message);
        }
    }
}

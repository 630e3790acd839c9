namespace De.DorraRo
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Where a file that is put into a mailbox is written first (a temporary file, if the mailbox needs one)
    /// and where it ends up.
    /// </summary>
    [DataContract]
    public class MidaNorUploadHelper
    {
        public MidaNorUploadHelper()
        {
        }

        public MidaNorUploadHelper(bool temporaryFilePathNeeded, string temporaryFullFilePath, string finalFileNameWithExtension, string finalFullFilePath, int finalMailboxId)
        {
            this.TemporaryFilePathNeeded = temporaryFilePathNeeded;
            this.TemporaryFullFilePath = temporaryFullFilePath;
            this.FinalFileNameWithExtension = finalFileNameWithExtension;
            this.FinalFullFilePath = finalFullFilePath;
            this.FinalMailboxId = finalMailboxId;
        }

        [DataMember]
        public int FinalMailboxId { get; set; }

        [DataMember]
        public string FinalFullFilePath { get; set; }

        [DataMember]
        public string FinalFileNameWithExtension { get; set; }

        /// <summary>
        /// Whether the file is written to <see cref="TemporaryFullFilePath"/> and then copied into the mailbox.
        /// </summary>
        [DataMember]
        public bool TemporaryFilePathNeeded { get; set; }

        [DataMember]
        public string TemporaryFullFilePath { get; set; }
    }
}

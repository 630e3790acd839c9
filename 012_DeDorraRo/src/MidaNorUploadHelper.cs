namespace De.DorraRo
{
    using System.IO;

    /// <summary>
    /// Where a file goes on its way into a mailbox: a temporary file (when one is needed) and the
    /// final name and folder in the mailbox.
    /// </summary>
    public class MidaNorUploadHelper
    {
        public MidaNorUploadHelper(bool temporaryFilePathNeeded, string temporaryFullFilePath, string finalFileNameWithExtension, string finalFolder, int finalMailboxId)
        {
            this.TemporaryFilePathNeeded = temporaryFilePathNeeded;
            this.TemporaryFullFilePath = temporaryFullFilePath;
            this.FinalFileNameWithExtension = finalFileNameWithExtension;
            this.FinalFullFilePath = string.IsNullOrEmpty(finalFolder) ? finalFileNameWithExtension : Path.Combine(finalFolder, finalFileNameWithExtension);
            this.FinalMailboxId = finalMailboxId;
        }

        public bool TemporaryFilePathNeeded { get; private set; }

        public string TemporaryFullFilePath { get; private set; }

        public string FinalFileNameWithExtension { get; private set; }

        public string FinalFullFilePath { get; private set; }

        public int FinalMailboxId { get; private set; }
    }
}

namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Marks a page of a template job as a placeholder for the file with <see cref="FileIndex"/>:
    /// whether the file is being added or has replaced the placeholder, and any error.
    /// </summary>
    [DataContract]
    public class LantavoJobPagePlaceholderSetting
    {
        [DataMember]
        public int FileIndex { get; set; }

        [DataMember]
        public LantavoPlaceholderStatus Status { get; private set; }

        [DataMember]
        public LantavoPlaceholderError Error { get; private set; }

        [DataMember]
        public string ErrorMessage { get; private set; }

        public void SetStatus(LantavoPlaceholderStatus status)
        {
            this.SetStatus(status, LantavoPlaceholderError.NoError, string.Empty);
        }

        public void SetStatus(LantavoPlaceholderStatus status, LantavoPlaceholderError error, string errorMessage)
        {
            this.Status = status;
            this.Error = error;
            this.ErrorMessage = errorMessage;
        }
    }
}

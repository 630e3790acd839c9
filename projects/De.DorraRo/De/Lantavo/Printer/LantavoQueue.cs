namespace De.Lantavo.Printer
{
    using System.Runtime.Serialization;
    using De.DorraRo.Model;

    /// <summary>
    /// A target that queues jobs for one installed printer.
    /// </summary>
    [DataContract]
    public class LantavoQueue : ILantavoTarget
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public bool IsAvailable { get; set; }

        /// <summary>
        /// The printer of the queue.
        /// </summary>
        [DataMember]
        public LantavoInstalledPrinter Printer { get; set; }

        public void CopyPropertiesFrom(ILantavoTarget other)
        {
            if (other != null)
            {
                this.Id = other.Id;
                this.DisplayName = other.DisplayName;
                this.IsAvailable = other.IsAvailable;
                this.Printer = (other as LantavoQueue)?.Printer ?? this.Printer;
            }
        }
    }
}

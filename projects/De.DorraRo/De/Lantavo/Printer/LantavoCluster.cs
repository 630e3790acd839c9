namespace De.Lantavo.Printer
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using De.DorraRo.Model;

    /// <summary>
    /// A target made of several installed printers; a job goes to one of them.
    /// </summary>
    [DataContract]
    public class LantavoCluster : ILantavoTarget
    {
        public LantavoCluster()
        {
            this.PrinterList = new ReadOnlyCollection<LantavoInstalledPrinter>(new List<LantavoInstalledPrinter>());
        }

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public bool IsAvailable { get; set; }

        /// <summary>
        /// The printers of the cluster.
        /// </summary>
        [DataMember]
        public ReadOnlyCollection<LantavoInstalledPrinter> PrinterList { get; set; }

        public void CopyPropertiesFrom(ILantavoTarget other)
        {
            if (other != null)
            {
                this.Id = other.Id;
                this.DisplayName = other.DisplayName;
                this.IsAvailable = other.IsAvailable;
                var cluster = other as LantavoCluster;
                if (cluster?.PrinterList != null)
                {
                    this.PrinterList = new ReadOnlyCollection<LantavoInstalledPrinter>(cluster.PrinterList.ToList());
                }
            }
        }
    }
}

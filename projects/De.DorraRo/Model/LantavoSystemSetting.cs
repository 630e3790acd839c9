namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The system settings that administrators change through the clients; the server keeps them in its
    /// system setting file.
    /// </summary>
    [DataContract]
    public class LantavoSystemSetting
    {
        public LantavoSystemSetting()
        {
            this.HistoryQueueSetting = new LantavoHistoryQueueSetting();
            this.HostPrinterSetting = new LantavoHostPrinterSetting();
            this.WorkflowSetting = new LantavoWorkflowSetting();
            this.DealerInfoSetting = new LantavoDealerInfoSetting();
            this.FileFormatSetting = new LantavoFileFormatSetting();
            this.TouchClientSetting = new LantavoTouchClientSetting();
            this.SmtpSetting = new LantavoSmtpSetting();
            this.PowerSaveSetting = new LantavoPowerSaveSetting();
            this.ScannerSetting = new LantavoSystemScannerSetting();
        }

        [DataMember]
        public LantavoHistoryQueueSetting HistoryQueueSetting { get; set; }

        [DataMember]
        public LantavoHostPrinterSetting HostPrinterSetting { get; set; }

        [DataMember]
        public LantavoWorkflowSetting WorkflowSetting { get; set; }

        [DataMember]
        public LantavoDealerInfoSetting DealerInfoSetting { get; set; }

        [DataMember]
        public LantavoFileFormatSetting FileFormatSetting { get; set; }

        [DataMember]
        public LantavoTouchClientSetting TouchClientSetting { get; set; }

        [DataMember]
        public LantavoSmtpSetting SmtpSetting { get; set; }

        [DataMember]
        public LantavoPowerSaveSetting PowerSaveSetting { get; set; }

        [DataMember]
        public LantavoSystemScannerSetting ScannerSetting { get; set; }

        /// <summary>
        /// Whether clients connect through a secured (TLS) transport.
        /// </summary>
        [DataMember]
        public bool UseTransportSecurity { get; set; }

        /// <summary>
        /// Takes the values of <paramref name="other"/> over. The part settings of this setting are kept (their
        /// values are copied), so subscribers to their changes stay attached; a part <paramref name="other"/>
        /// lacks keeps its values.
        /// </summary>
        public void Merge(LantavoSystemSetting other)
        {
            if (other != null)
            {
                LantavoDataContractCloner.CopyDataMembers(other, this);
            }
        }

        /// <summary>
        /// A copy that shares no object with this setting.
        /// </summary>
        public LantavoSystemSetting DeepClone()
        {
            return LantavoDataContractCloner.Clone(this);
        }
    }
}

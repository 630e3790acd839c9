namespace De.DorraRo.Model
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    /// <summary>
    /// System settings of the host printer: master margins, maximum image length, queueing, media
    /// size choice and media zooms.
    /// </summary>
    [DataContract]
    public class LantavoHostPrinterSetting : INotifyPropertyChanged
    {
        private double _masterLeadCopy;
        private double _masterTrailCopy;
        private double _masterLeadPrint;
        private double _masterTrailPrint;
        private double _maximumImageLength;
        private LantavoMaximumImageLengthBehavior _maximumImageLengthBehavior;
        private LantavoJobQueueingMode _queueingMode;
        private LantavoHostPrinterMediaSizeMode _mediaSizeMode;
        private LantavoColorantColor _monochromeColorant;
        private List<LantavoMediaZoom> _mediaZoom = new List<LantavoMediaZoom>();

        /// <summary>
        /// The leading margin of copies in millimetres.
        /// </summary>
        [DataMember]
        public double MasterLeadCopy
        {
            get { return this._masterLeadCopy; }
            set { this.SetField(ref this._masterLeadCopy, value); }
        }

        [DataMember]
        public double MasterTrailCopy
        {
            get { return this._masterTrailCopy; }
            set { this.SetField(ref this._masterTrailCopy, value); }
        }

        [DataMember]
        public double MasterLeadPrint
        {
            get { return this._masterLeadPrint; }
            set { this.SetField(ref this._masterLeadPrint, value); }
        }

        [DataMember]
        public double MasterTrailPrint
        {
            get { return this._masterTrailPrint; }
            set { this.SetField(ref this._masterTrailPrint, value); }
        }

        /// <summary>
        /// The longest image in millimetres; 0 for no limit.
        /// </summary>
        [DataMember]
        public double MaximumImageLength
        {
            get { return this._maximumImageLength; }
            set { this.SetField(ref this._maximumImageLength, value); }
        }

        [DataMember]
        public LantavoMaximumImageLengthBehavior MaximumImageLengthBehavior
        {
            get { return this._maximumImageLengthBehavior; }
            set { this.SetField(ref this._maximumImageLengthBehavior, value); }
        }

        [DataMember]
        public LantavoJobQueueingMode QueueingMode
        {
            get { return this._queueingMode; }
            set { this.SetField(ref this._queueingMode, value); }
        }

        [DataMember]
        public LantavoHostPrinterMediaSizeMode MediaSizeMode
        {
            get { return this._mediaSizeMode; }
            set { this.SetField(ref this._mediaSizeMode, value); }
        }

        /// <summary>
        /// The colorant monochrome prints use.
        /// </summary>
        [DataMember]
        public LantavoColorantColor MonochromeColorant
        {
            get { return this._monochromeColorant; }
            set { this.SetField(ref this._monochromeColorant, value); }
        }

        [DataMember]
        public List<LantavoMediaZoom> MediaZoom
        {
            get { return this._mediaZoom; }
            set { this.SetField(ref this._mediaZoom, value); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

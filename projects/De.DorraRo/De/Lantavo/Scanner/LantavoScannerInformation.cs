namespace De.Lantavo.Scanner
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;
    using De.DorraRo.Model;

    /// <summary>
    /// What the active scanner reports about itself: name, colour depths, size limits, firmware
    /// and serial number.
    /// </summary>
    [DataContract]
    public class LantavoScannerInformation : INotifyPropertyChanged
    {
        private string _displayName;
        private LantavoColorDepths _colorDepths;
        private bool _isAdvancedPaperSizeDetectionSystem;
        private double _maximumLength;
        private double _maximumWidth;
        private string _firmwareVersion;
        private string _serialNumber;

        [DataMember]
        public string DisplayName
        {
            get { return this._displayName; }
            set { this.SetField(ref this._displayName, value); }
        }

        [DataMember]
        public LantavoColorDepths ColorDepths
        {
            get { return this._colorDepths; }
            set { this.SetField(ref this._colorDepths, value); }
        }

        /// <summary>
        /// True for a scanner that measures any original width instead of detecting fixed widths.
        /// </summary>
        [DataMember]
        public bool IsAdvancedPaperSizeDetectionSystem
        {
            get { return this._isAdvancedPaperSizeDetectionSystem; }
            set { this.SetField(ref this._isAdvancedPaperSizeDetectionSystem, value); }
        }

        [DataMember]
        public double MaximumLength
        {
            get { return this._maximumLength; }
            set { this.SetField(ref this._maximumLength, value); }
        }

        [DataMember]
        public double MaximumWidth
        {
            get { return this._maximumWidth; }
            set { this.SetField(ref this._maximumWidth, value); }
        }

        [DataMember]
        public string FirmwareVersion
        {
            get { return this._firmwareVersion; }
            set { this.SetField(ref this._firmwareVersion, value); }
        }

        [DataMember]
        public string SerialNumber
        {
            get { return this._serialNumber; }
            set { this.SetField(ref this._serialNumber, value); }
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

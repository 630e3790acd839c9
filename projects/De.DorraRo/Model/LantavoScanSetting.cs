using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// How a job file is scanned and where the scan goes: size and cut mode, image corrections,
    /// scan quality, stamp, output file and its destination.
    /// </summary>
    [DataContract]
    public class LantavoScanSetting : INotifyPropertyChanged
    {
        /// <summary>
        /// The output resolutions (dpi) a scan can be made with.
        /// </summary>
        public static readonly IReadOnlyList<double> SelectableOutputResolutions = new[] { 100.0, 150.0, 200.0, 300.0, 400.0, 600.0 };

        #region Fields

        private LantavoProcessingStatuses _scanStatus;
        private LantavoCutMode _scanMode;
        private LantavoMillimeterSize _scanSize = new LantavoMillimeterSize();
        private bool _automaticWidth;
        private bool _automaticHeight;
        private LantavoColorMode _colorMode;
        private double _outputResolution;
        private bool _doDeskew;
        private bool _doInvert;
        private bool _doDespeckle;
        private LantavoMirroring _mirroring;
        private LantavoRotation _rotation;
        private double _scalingFactor = 1.0;
        private string _topLabel;
        private LantavoScanQualitySetting _scanQuality = new LantavoScanQualitySetting();
        private int _scannerId = -1;
        private LantavoScannerSpecificSetting _scannerSettingMonochrome = new LantavoScannerSpecificSetting();
        private int _stampId;
        private LantavoStampPreset _stamp;
        private LantavoFileFormatOutputSetting _fileFormatOutputSetting = new LantavoFileFormatOutputSetting();
        private LantavoFileFormatOutputPreset _fileFormatOutputPreset;
        private bool _doScanToFile;
        private string _fileName;
        private string _fileNameForTemplate;
        private string _fullFilename;
        private string _fileDestinationFolder;
        private int _fileMailboxId;
        private bool _doMultipage;
        private bool _doIncrementFileName;
        private string _recipientEmail;
        private long _resultingFileSize;
        private DateTime? _finishedAt;

        #endregion Fields

        #region Properties

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public LantavoProcessingStatuses ScanStatus
        {
            get { return this._scanStatus; }
            set { this.SetField(ref this._scanStatus, value); }
        }

        [DataMember]
        public LantavoCutMode ScanMode
        {
            get { return this._scanMode; }
            set { this.SetField(ref this._scanMode, value); }
        }

        /// <summary>
        /// The size of the scanned area in millimetres.
        /// </summary>
        [DataMember]
        public LantavoMillimeterSize ScanSize
        {
            get { return this._scanSize; }
            set { this.SetField(ref this._scanSize, value); }
        }

        [DataMember]
        public bool AutomaticWidth
        {
            get { return this._automaticWidth; }
            set { this.SetField(ref this._automaticWidth, value); }
        }

        [DataMember]
        public bool AutomaticHeight
        {
            get { return this._automaticHeight; }
            set { this.SetField(ref this._automaticHeight, value); }
        }

        [DataMember]
        public LantavoColorMode ColorMode
        {
            get { return this._colorMode; }
            set { this.SetField(ref this._colorMode, value); }
        }

        /// <summary>
        /// The resolution of the scanned image in dpi.
        /// </summary>
        [DataMember]
        public double OutputResolution
        {
            get { return this._outputResolution; }
            set { this.SetField(ref this._outputResolution, value); }
        }

        [DataMember]
        public bool DoDeskew
        {
            get { return this._doDeskew; }
            set { this.SetField(ref this._doDeskew, value); }
        }

        [DataMember]
        public bool DoInvert
        {
            get { return this._doInvert; }
            set { this.SetField(ref this._doInvert, value); }
        }

        [DataMember]
        public bool DoDespeckle
        {
            get { return this._doDespeckle; }
            set { this.SetField(ref this._doDespeckle, value); }
        }

        [DataMember]
        public LantavoMirroring Mirroring
        {
            get { return this._mirroring; }
            set { this.SetField(ref this._mirroring, value); }
        }

        [DataMember]
        public LantavoRotation Rotation
        {
            get { return this._rotation; }
            set { this.SetField(ref this._rotation, value); }
        }

        [DataMember]
        public double ScalingFactor
        {
            get { return this._scalingFactor; }
            set { this.SetField(ref this._scalingFactor, value); }
        }

        [DataMember]
        public string TopLabel
        {
            get { return this._topLabel; }
            set { this.SetField(ref this._topLabel, value); }
        }

        /// <summary>
        /// The filter chains of the scan.
        /// </summary>
        [DataMember]
        public LantavoScanQualitySetting ScanQuality
        {
            get { return this._scanQuality; }
            set { this.SetField(ref this._scanQuality, value); }
        }

        /// <summary>
        /// The filter chain of black-and-white and grey scans (kept in <see cref="ScanQuality"/>).
        /// </summary>
        [IgnoreDataMember]
        public LantavoFilterChain FilterChainMono
        {
            get { return this.ScanQuality?.FilterChainMono; }
            set
            {
                this.ScanQuality = this.ScanQuality ?? new LantavoScanQualitySetting();
                this.ScanQuality.FilterChainMono = value;
                this.OnPropertyChanged(nameof(this.ScanQuality));
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// The filter chain of colour scans (kept in <see cref="ScanQuality"/>).
        /// </summary>
        [IgnoreDataMember]
        public LantavoFilterChain FilterChainColor
        {
            get { return this.ScanQuality?.FilterChainColor; }
            set
            {
                this.ScanQuality = this.ScanQuality ?? new LantavoScanQualitySetting();
                this.ScanQuality.FilterChainColor = value;
                this.OnPropertyChanged(nameof(this.ScanQuality));
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// The scanner the setting is made for, -1 for any scanner.
        /// </summary>
        [DataMember]
        public int ScannerId
        {
            get { return this._scannerId; }
            set { this.SetField(ref this._scannerId, value); }
        }

        /// <summary>
        /// The scanner's own options for black-and-white scans (threshold, background, ...).
        /// </summary>
        [DataMember]
        public LantavoScannerSpecificSetting ScannerSettingMonochrome
        {
            get { return this._scannerSettingMonochrome; }
            set { this.SetField(ref this._scannerSettingMonochrome, value); }
        }

        [DataMember]
        public int StampId
        {
            get { return this._stampId; }
            set { this.SetField(ref this._stampId, value); }
        }

        /// <summary>
        /// The stamp preset chosen on the client.
        /// </summary>
        [DataMember]
        public LantavoStampPreset Stamp
        {
            get { return this._stamp; }
            set { this.SetField(ref this._stamp, value); }
        }

        [DataMember]
        public LantavoFileFormatOutputSetting FileFormatOutputSetting
        {
            get { return this._fileFormatOutputSetting; }
            set { this.SetField(ref this._fileFormatOutputSetting, value); }
        }

        /// <summary>
        /// The output file type preset chosen on the client.
        /// </summary>
        [DataMember]
        public LantavoFileFormatOutputPreset FileFormatOutputPreset
        {
            get { return this._fileFormatOutputPreset; }
            set { this.SetField(ref this._fileFormatOutputPreset, value); }
        }

        [DataMember]
        public bool DoScanToFile
        {
            get { return this._doScanToFile; }
            set { this.SetField(ref this._doScanToFile, value); }
        }

        /// <summary>
        /// The file name; '#' characters are replaced by a running number.
        /// </summary>
        [DataMember]
        public string FileName
        {
            get { return this._fileName; }
            set { this.SetField(ref this._fileName, value); }
        }

        /// <summary>
        /// The file name of the template the scan was made from.
        /// </summary>
        [DataMember]
        public string FileNameForTemplate
        {
            get { return this._fileNameForTemplate; }
            set { this.SetField(ref this._fileNameForTemplate, value); }
        }

        /// <summary>
        /// The name the scan file was finally stored under.
        /// </summary>
        [DataMember]
        public string FullFilename
        {
            get { return this._fullFilename; }
            set { this.SetField(ref this._fullFilename, value); }
        }

        [DataMember]
        public string FileDestinationFolder
        {
            get { return this._fileDestinationFolder; }
            set { this.SetField(ref this._fileDestinationFolder, value); }
        }

        [DataMember]
        public int FileMailboxId
        {
            get { return this._fileMailboxId; }
            set { this.SetField(ref this._fileMailboxId, value); }
        }

        [DataMember]
        public bool DoMultipage
        {
            get { return this._doMultipage; }
            set { this.SetField(ref this._doMultipage, value); }
        }

        [DataMember]
        public bool DoIncrementFileName
        {
            get { return this._doIncrementFileName; }
            set { this.SetField(ref this._doIncrementFileName, value); }
        }

        [DataMember]
        public string RecipientEmail
        {
            get { return this._recipientEmail; }
            set { this.SetField(ref this._recipientEmail, value); }
        }

        /// <summary>
        /// The size of the scan file in bytes.
        /// </summary>
        [DataMember]
        public long ResultingFileSize
        {
            get { return this._resultingFileSize; }
            set { this.SetField(ref this._resultingFileSize, value); }
        }

        [DataMember]
        public DateTime? FinishedAt
        {
            get { return this._finishedAt; }
            set { this.SetField(ref this._finishedAt, value); }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The colour depth of the scan image for its colour mode.
        /// </summary>
        public LantavoColorDepths CurrentColorDepths()
        {
            switch (this.ColorMode)
            {
                case LantavoColorMode.BlackWhite:
                    return LantavoColorDepths.ColorDepth1;
                case LantavoColorMode.Gray:
                    return LantavoColorDepths.ColorDepth8;
                case LantavoColorMode.Color:
                    return LantavoColorDepths.ColorDepth32;
                default:
                    return LantavoColorDepths.None;
            }
        }

        /// <summary>
        /// Forgets the calculated adaptive black and white points of the filter chains.
        /// </summary>
        public void ClearCalculatedAdaptiveValues()
        {
            this.ScanQuality?.ClearCalculatedAdaptiveValues();
        }

        /// <summary>
        /// Takes over what a template passes on to its files: how to scan and where the file goes,
        /// but not the state and results of a scan.
        /// </summary>
        public void CopyContentFromForTemplate(LantavoScanSetting other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));
            var copy = LantavoDataContractCloner.Clone(other);
            this.ScanMode = copy.ScanMode;
            this.ScanSize = copy.ScanSize;
            this.AutomaticWidth = copy.AutomaticWidth;
            this.AutomaticHeight = copy.AutomaticHeight;
            this.ColorMode = copy.ColorMode;
            this.OutputResolution = copy.OutputResolution;
            this.DoDeskew = copy.DoDeskew;
            this.DoInvert = copy.DoInvert;
            this.DoDespeckle = copy.DoDespeckle;
            this.Mirroring = copy.Mirroring;
            this.Rotation = copy.Rotation;
            this.ScalingFactor = copy.ScalingFactor;
            this.TopLabel = copy.TopLabel;
            this.ScanQuality = copy.ScanQuality;
            this.ScannerId = copy.ScannerId;
            this.ScannerSettingMonochrome = copy.ScannerSettingMonochrome;
            this.StampId = copy.StampId;
            this.Stamp = copy.Stamp;
            this.FileFormatOutputSetting = copy.FileFormatOutputSetting;
            this.FileFormatOutputPreset = copy.FileFormatOutputPreset;
            this.DoScanToFile = copy.DoScanToFile;
            this.FileName = copy.FileName;
            this.FileDestinationFolder = copy.FileDestinationFolder;
            this.FileMailboxId = copy.FileMailboxId;
            this.DoMultipage = copy.DoMultipage;
            this.DoIncrementFileName = copy.DoIncrementFileName;
            this.RecipientEmail = copy.RecipientEmail;
        }

        #endregion Methods

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool SetField<TValue>(ref TValue field, TValue value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<TValue>.Default.Equals(field, value))
                return false;
            field = value;
            this.OnPropertyChanged(propertyName);
            return true;
        }

        #endregion INotifyPropertyChanged
    }
}

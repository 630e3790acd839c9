using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Contains information about an object (job, layout, footprint...) that will be sent to a printing device during the printing process.
    /// </summary>
    [DataContract(IsReference = true)]
    [KnownType(typeof(LantavoPrintTask))]
    [KnownType(typeof(LantavoPrintObjectCoreDetail))]
    public class LantavoPrintObject : INotifyPropertyChanged, ILantavoChecksForSameDitheredFile
    {
        #region Constants

        /// <summary>
        /// The job ID that corresponds to a single file (one-file job).
        /// </summary>
        public const long NonUnitaryJobId = -1;
        /// <summary>
        /// Value of ExitTray that means for a job in which an exit tray was not defined.
        /// </summary>
        public const int UndefinedExitTray = -1;
        /// <summary>
        /// Value of FoldingProgram that means for a job in which a folding program was not defined.
        /// </summary>
        public const int UndefinedFoldingProgram = -1;
        /// <summary>
        /// Value of DelayForNextPage that means for a job in which a delay for next page was not defined.
        /// </summary>
        public const int UndefinedDelayForNextPage = -1;
        /// <summary>
        /// Value of ImageEnhancement that means for a job in which an image enahancement was not defined.
        /// </summary>
        public const int UndefinedImageEnhancement = -1;

        #endregion

        #region Fields

        private LantavoPrintTask _printTask;
        public const string PrintTaskPropertyName = "PrintTask";
        /// <summary>
        /// Initializers give an object created in code non-null nested settings. DataContract
        /// deserialization runs neither field initializers nor constructors, so on a deserialized
        /// object these fields hold only what the data supplies.
        /// </summary>
        private LantavoMillimeterRectangle _areaRectangle = new LantavoMillimeterRectangle();
        private LantavoMillimeterRectangle _panelRectangle = new LantavoMillimeterRectangle();
        private LantavoHpglSetting _hpglSetting = new LantavoHpglSetting();
        private LantavoStampSetting _stamp = new LantavoStampSetting();
        private LantavoMillimeterPosition _printPosition = new LantavoMillimeterPosition();
        private LantavoMediaPrintModeVersionPath _mediaPrintModeVersionPath = new LantavoMediaPrintModeVersionPath();
        private LantavoMillimeterBorder _whiteBorder = new LantavoMillimeterBorder();
        private LantavoPrintQualitySetting _printQualitySetting = new LantavoPrintQualitySetting();
        private LantavoPsSetting _psSetting = new LantavoPsSetting();
        private LantavoProcessingStatuses _status;
        /// <summary>
        /// These names are passed to OnPropertyChanged. Each must equal its property's name, or
        /// listeners bound by name miss the change.
        /// </summary>
        public const string StatusPropertyName = "Status";
        private DateTime? _finishedAt;
        public const string FinishedAtPropertyName = "FinishedAt";
        private double _progress;
        public const string ProgressPropertyName = "Progress";
        private LantavoCostTrackingData _costTrackingData;
        public const string CostTrackingDataPropertyName = "CostTrackingData";

        #endregion

        #region Ctor

        /// <summary>
        /// Creates a default print object.
        /// </summary>
        public LantavoPrintObject()
        {
            // The constructor runs only for objects created in code. Deserialized objects take
            // these collections and values from the data instead.
            AuxiliaryFileFingerprints = new List<string>();
            AccountingFields = new Dictionary<string, string>();
            MediaSizeId = -1;
            // A factor of 1.0 leaves the driver's final scaling neutral. The default 0 of a double
            // would scale the output to nothing.
            AdditionalScaleFactorX = 1.0;
            AdditionalScaleFactorY = 1.0;
            // Filters are created only on this default setting. A PrintQualitySetting assigned
            // later does not get this call.
            this.PrintQualitySetting.CreateFilters();
        }

        #endregion

        #region Properties

        #region BaseData

        /// <summary>
        /// The ID of the print layout that should be printed.
        /// </summary>
        [DataMember]
        public virtual long Id { get; set; }

        [DataMember]
        public virtual string PrintFileFingerprint { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// put the name of the pdf file.
        /// This member is useful in a manual workflow each time we have just one file and no job file is generated.
        /// </summary>
        [DataMember]
        public virtual string OriginalFileName { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public LantavoMirroring Mirroring
        {
            // The value lives in a private int property that is not a DataMember, so only the
            // enum-typed property is serialized. The cast does not validate, so an undefined enum
            // value is stored and returned as is. ImageDataFormat, FileType, EffectiveRotation and
            // AnchorRoll follow the same pattern.
            get { return (LantavoMirroring)Mirroring_LantavoMirroring; }
            set { Mirroring_LantavoMirroring = (int)value; }
        }

        private int Mirroring_LantavoMirroring { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public virtual string JobTitle { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public virtual string JobOwner { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public virtual double Scaling { get; set; }

        [DataMember]
        public virtual long PrinterTemplateId { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public LantavoImageDataFormat ImageDataFormat
        {
            get { return (LantavoImageDataFormat)ImageDataFormat_LantavoImageDataFormat; }
            set { ImageDataFormat_LantavoImageDataFormat = (int)value; }
        }

        private int ImageDataFormat_LantavoImageDataFormat { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public LantavoFileType FileType
        {
            get { return (LantavoFileType)FileType_LantavoFileType; }
            set { FileType_LantavoFileType = (int)value; }
        }

        private int FileType_LantavoFileType { get; set; }
        /// <summary>
        /// Used for print data status after processing for RTL render server.
        /// </summary>
        [DataMember]
        public LantavoRotation EffectiveRotation
        {
            get { return (LantavoRotation)EffectiveRotation_LantavoRotation; }
            set { EffectiveRotation_LantavoRotation = (int)value; }
        }

        private int EffectiveRotation_LantavoRotation { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public virtual int SetNumber { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public virtual int CopyNumber { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public LantavoAnchorRoll AnchorRoll
        {
            get { return (LantavoAnchorRoll)AnchorRoll_LantavoAnchorRoll; }
            set { AnchorRoll_LantavoAnchorRoll = (int)value; }
        }

        private int AnchorRoll_LantavoAnchorRoll { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public virtual int ExitTray { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public virtual int FoldingProgram { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public virtual int DelayForNextPage { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public virtual int ImageEnhancement { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public virtual LantavoMillimeterRectangle AreaRectangle
        {
            get { return _areaRectangle; }
            set
            {
                _areaRectangle = value;
            }
        }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public virtual LantavoMillimeterRectangle PanelRectangle
        {
            get { return _panelRectangle; }
            // SizeForNesting reads PanelRectangle.Size, so this must not be null when that is
            // read. This setter raises no change notification.
            set
            {
                _panelRectangle = value;

            }
        }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public virtual LantavoHpglSetting HpglSetting
        {
            get { return _hpglSetting; }
            set
            {
                _hpglSetting = value;
            }
        }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public virtual LantavoStampSetting Stamp
        {
            get { return _stamp; }
            set
            {
                _stamp = value;
            }
        }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public virtual LantavoMillimeterPosition PrintPosition
        {
            get { return _printPosition; }
            set
            {
                _printPosition = value;
            }
        }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public virtual LantavoMediaPrintModeVersionPath MediaPrintModeVersionPath
        {
            get { return _mediaPrintModeVersionPath; }
            // PrintResolution and the MediaId, print mode and colorant shortcuts all read through
            // this path and its nested parts. These must be set before any of them is read.
            set
            {
                _mediaPrintModeVersionPath = value;
            }
        }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public virtual LantavoMillimeterBorder WhiteBorder
        {
            get { return _whiteBorder; }
            // SizeForNesting adds all four sides of this border, so it must not be null when that
            // is read.
            set
            {
                _whiteBorder = value;
            }
        }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public virtual LantavoPrintQualitySetting PrintQualitySetting
        {
            get { return _printQualitySetting; }
            // Replacing this setting skips the CreateFilters call the constructor made on the
            // default one. IsMonochrome reads this setting directly, not
            // EffectivePrintQualitySetting.
            set
            {
                _printQualitySetting = value;
            }
        }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public virtual LantavoPsSetting PsSetting
        {
            get { return _psSetting; }
            set
            {
                _psSetting = value;
            }
        }
        /// <summary>
        /// PrintTask and the task's PrintObjects refer to each other. IsReference on the data
        /// contract lets this cycle serialize as references instead of recursing without end.
        /// </summary>
        [DataMember]
        public virtual LantavoPrintTask PrintTask
        {
            get
            {
                return _printTask;
            }
            set
            {
                // Reassigning the current task returns here, so the object is not removed and
                // re-added.
                if (_printTask != value)
                {
                    var previousValue = _printTask;
                    // The field changes before the fixup. If adding to or removing from
                    // PrintObjects sets PrintTask again, that call then meets the equality check
                    // and stops.
                    _printTask = value;
                    FixupPrintTask(previousValue);
                }
            }
        }

        [DataMember]
        public virtual LantavoPrintObjectCoreDetail CoreDetail { get; set; }

        /// <summary>
        /// Keeps both sides of the link in step. The object is taken out of the previous task's
        /// PrintObjects and listed once in the current task's.
        /// </summary>
        private void FixupPrintTask(LantavoPrintTask previousValue)
        {
            if (previousValue != null && previousValue.PrintObjects.Contains(this))
            {
                previousValue.PrintObjects.Remove(this);
            }

            // Setting PrintTask to null only takes the object out of the old task.
            if (PrintTask != null)
            {
                // The Contains check keeps the object from being listed twice.
                if (!PrintTask.PrintObjects.Contains(this))
                {
                    PrintTask.PrintObjects.Add(this);
                }
            }
        }

        #endregion

        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public LantavoTechnicalLabel TechnicalLabel { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public uint UsedFeederIndex { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public LantavoPostscriptDitherModeEx PostscriptMonochromeDitherMode { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public double PostscriptMinimumFeatureSize { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public double PostscriptMinimumLineWidth { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public double HpglMinimumLineWidth { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public double HpglMinimumGrayscale { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public double HpglMinimumDitheredLineWidth { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public int DwfMinimumLineWeight { get; set; }
        /// <summary>
        /// Scaling factor x applied by print driver at the end of the rendering process.
        /// </summary>
        [DataMember]
        public double AdditionalScaleFactorX { get; set; }
        /// <summary>
        /// Scaling factor y applied by print driver at the end of the rendering process.
        /// </summary>
        [DataMember]
        public double AdditionalScaleFactorY { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public LantavoOpenApiPrintDensitySetting PrintDensity { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public string UserName { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public int MediaSizeId { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public LantavoFeederType RequestedFeederType { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public LantavoColorantColor MonochromeColorant { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public Dictionary<string, string> AccountingFields { get; private set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public LantavoPageDetail PageDetail { get; set; }
        /// <summary>
        /// When this print object contains a print file, you can add other files that will be used during printing process.
        /// </summary>
        [DataMember]
        public IEnumerable<string> AuxiliaryFileFingerprints { get; private set; }

        /// <summary>
        /// Used for print data status after processing.
        /// Holds the original job ID.
        /// </summary>
        [DataMember]
        public long JobId { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public LantavoFilterChain ScanToFileFilterChain { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public bool IsInkedArea { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public LantavoPrintSetting PrintSetting { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// Indicates which page index will be given to the print driver.
        /// </summary>
        [DataMember]
        public int PrintRelatedPageIndex { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public bool DoCropOnPrinterMargins { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public LantavoMillimeterBorderPlain PrinterBorder { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public string PrinterHint { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public string ScannerHint { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public string ColorManagementHint { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public string ProgramNameHint { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public string ProgramVersionHint { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public string SourceDpiHint { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public string OutputDpiHint { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public string FilterHint { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public string FileSpecificPresetHint { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public string ScaleHint { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public string WorkstationHint { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public string JobNumberHint { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public string JobOwnerHint { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public string AccountingHint { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public string PageSetCopyNumberHint { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public string JobTitleHint { get; set; }
        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        [DataMember]
        public string FileNameHint { get; set; }
        /// <summary>
        /// This is the entailed property instead of the job's property JobRank.
        /// </summary>
        public double JobRank { get; set; }
        /// <summary>
        /// When there is an embedded ICC profile in a print file, this is the output filename of an extracted ICC profile. Useful in profile conversion for instance...
        /// </summary>
        public string ExtractedIccProfileFileName { get; set; }
        /// <summary>
        /// This is the effective print quality that should be applied to printed job. This print quality could be the job print quality when please use custom print quality is checked, the options defined in the layout when "Please use layout options" is checked, and the preset registered to the queue no choice was made. This print quality might also be modified by RIP rules.
        /// </summary>
        [DataMember]
        public LantavoPrintQualitySetting EffectivePrintQualitySetting { get; set; }
        /// <summary>
        /// When a device has an feeder that can choose different exit, this is the exit order that should be applied.
        /// </summary>
        public LantavoPaperOrder ExitPaperOrder { get; set; }
        /// <summary>
        /// If False, the job is colored.
        /// </summary>
        public bool IsMonochrome
        {
            // Any ColorMode other than Colored counts as monochrome, including values with no
            // named member.
            get { return !(PrintQualitySetting.ColorMode == LantavoColorMode.Colored); }
        }

        #endregion

        /// <summary>
        /// This method effectively adds a rotation to the present rendering information.
        /// </summary>
        public void AddRotation(LantavoRotation rotation)
        {
            // Adds the given rotation to EffectiveRotation in 90-degree steps. Values other than
            // the three named turns count as 0. Example: EffectiveRotation Rotate270 plus
            // Rotate180 gives 450, which wraps to 90 and yields Rotate90.
            int total = 0;
            switch (rotation)
            {
                case LantavoRotation.Rotate90:
                    total += 90;
                    break;
                case LantavoRotation.Rotate180:
                    total += 180;
                    break;
                case LantavoRotation.Rotate270:
                    total += 270;
                    break;

            }
            switch (EffectiveRotation)
            {
                case LantavoRotation.Rotate90:
                    total += 90;
                    break;
                case LantavoRotation.Rotate180:
                    total += 180;
                    break;
                case LantavoRotation.Rotate270:
                    total += 270;
                    break;
            }
            // Both inputs are at most 270, so the sum is at most 540. After the modulo it is
            // always 0, 90, 180 or 270, so one case below always matches.
            total = total % 360;
            switch (total)
            {
                case 0:
                case 360:
                    EffectiveRotation = LantavoRotation.None;
                    break;
                case 90:
                    EffectiveRotation = LantavoRotation.Rotate90;
                    break;
                case 180:
                    EffectiveRotation = LantavoRotation.Rotate180;
                    break;
                case 270:
                    EffectiveRotation = LantavoRotation.Rotate270;
                    break;
            }
        }

        /// <summary>
        /// Returns the dimensions necessary to print this job, counting rotation and margins. It has nothing to do with the real panel dimensions, and is valuable only to fit this job in a roll with other jobs.
        /// </summary>
        /// <value>
        /// The size for nesting.
        /// </value>
        public LantavoMillimeterSize SizeForNesting
        {
            // Computed on every read; nothing is cached. A quarter turn swaps the panel's width
            // and height before the borders are added, and the borders themselves are not swapped:
            // Left and Right always add to the width, Top and Bottom always add to the height.
            // Example: a 600 x 900 mm panel with 5 mm on every side and Rotate90 gives 910 x 610
            // mm.
            get
            {
                double width = 0;
                double height = 0;

                // None and Rotate180 keep the panel's orientation; only the 90 and 270 turns swap
                // the axes.
                if (EffectiveRotation == LantavoRotation.Rotate90 || EffectiveRotation == LantavoRotation.Rotate270)
                {
                    width = PanelRectangle.Size.Height + WhiteBorder.Left + WhiteBorder.Right;
                    height = PanelRectangle.Size.Width + WhiteBorder.Top + WhiteBorder.Bottom;
                }
                else
                {
                    width = PanelRectangle.Size.Width + WhiteBorder.Left + WhiteBorder.Right;
                    height = PanelRectangle.Size.Height + WhiteBorder.Top + WhiteBorder.Bottom;
                }
                return new LantavoMillimeterSize(width, height);
            }
        }


        #region JobPanelId

        /// <summary>
        /// Used for print data status after processing.
        /// </summary>
        public long JobPanelId { get; set; }

        #endregion

        #region RollWidth

        /// <summary>
        /// Not a DataMember, so it is not serialized and reads 0 after deserialization.
        /// </summary>
        public double RollWidth { get; set; }

        #endregion

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                _propertyChanged += value;
            }
            remove
            {
                _propertyChanged -= value;
            }
        }

        private event PropertyChangedEventHandler _propertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            _propertyChanged.Raise(this, e);
        }

        protected virtual void OnPropertyChanged(String propertyName)
        {
            _propertyChanged.Raise(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        [DataMember]
        public LantavoProcessingStatuses Status
        {
            get
            {
                return _status;
            }
            set
            {
                // Raises PropertyChanged only on a real change. Assigning the current status again
                // is silent.
                if (_status != value)
                {
                    _status = value;
                    OnPropertyChanged(StatusPropertyName);
                }
            }
        }

        [DataMember]
        public DateTime? FinishedAt
        {
            get
            {
                return _finishedAt;
            }
            set
            {
                // Nullable comparison: null to null is no change, while null to a value or a value
                // to null raises the event.
                if (_finishedAt != value)
                {
                    _finishedAt = value;
                    OnPropertyChanged(FinishedAtPropertyName);
                }
            }
        }

        /// <summary>
        /// No DataMember. Like JobRank, JobPanelId and RollWidth, progress is not serialized and
        /// reads 0 after deserialization, while Status, FinishedAt and CostTrackingData are
        /// carried.
        /// </summary>
        public double Progress
        {
            get { return _progress; }
            set
            {
                // Exact double comparison: any difference, however small, raises the event. NaN
                // never equals itself, so assigning NaN raises it every time.
                if (_progress != value)
                {
                    _progress = value;
                    OnPropertyChanged(ProgressPropertyName);
                }
            }
        }

        [DataMember]
        public LantavoCostTrackingData CostTrackingData
        {
            get { return _costTrackingData; }
            set
            {
                // Only replacing the object raises the event. Changes made inside the current
                // instance do not.
                if (_costTrackingData != value)
                {
                    _costTrackingData = value;
                    OnPropertyChanged(CostTrackingDataPropertyName);
                }
            }
        }



        /// <summary>
        /// Returns the item's print resolution
        /// </summary>
        public LantavoResolution PrintResolution
        {
            // A new resolution is built from the print mode version on every read, so writes to
            // the result are not kept. PrintModeIsotropic compares its AspectRatio with 1.0
            // exactly.
            get { return new LantavoResolution(this.MediaPrintModeVersionPath.PrintModeVersion.ResolutionX, this.MediaPrintModeVersionPath.PrintModeVersion.ResolutionY); }
        }

        #region PageIndex (the index of the object within a stack of objects)

        /// <summary>
        /// Gets the page index of this object.
        /// </summary>
        public int PageIndex { get { return this.PageDetail.PageIndex; } }

        #endregion

        #region MediaId (get shortcut for MediaId of MediaPrintModeVersionPath)

        /// <summary>
        /// Gets the media id.
        /// </summary>
        public long MediaId { get { return this.MediaPrintModeVersionPath.MediaId; } }

        #endregion

        #region MediaInfoVersionId (get shortcut for VersionId of MediaPrintModeVersionPath)

        /// <summary>
        /// Gets the version id of the media.
        /// </summary>
        public int MediaInfoVersionId { get { return this.MediaPrintModeVersionPath.MediaInfoVersion.Id; } }

        #endregion

        #region ColorantType (get shortcut for ColorantType of MediaPrintModeVersionPath)

        /// <summary>
        /// Gets the colorant type.
        /// </summary>
        public LantavoColorantTypes ColorantType { get { return this.MediaPrintModeVersionPath.MediaColorantCompatibility.ColorantTypes; } }

        #endregion

        #region PrintModeId (the id of the print mode)

        /// <summary>
        /// Gets the print mode id.
        /// </summary>
        public int PrintModeId { get { return this.MediaPrintModeVersionPath.PrintMode.Id; } }

        #endregion

        #region PrintModeVersionId (the id of the print mode version)

        /// <summary>
        /// Gets the print mode version id.
        /// </summary>
        public int PrintModeVersionId { get { return this.MediaPrintModeVersionPath.PrintModeVersion.Id; } }

        #endregion

        #region PrintModeIsotropic (indicates whether the print mode version has equal scan and print media distances)

        /// <summary>
        /// Gets a value indicating whether the scan and print media distances are equal.
        /// </summary>
        public bool PrintModeIsotropic { get { return this.PrintResolution.AspectRatio == 1.0; } }

        #endregion

        #region ToString

        public override string ToString()
        {
            // PageIndex reads through PageDetail, so ToString needs PageDetail to be set. The
            // invariant culture keeps JobRank's decimal separator the same on every machine.
            return string.Format(CultureInfo.InvariantCulture, "{0} ({1} / PageIndex {2}, JobRank {3}, Status {4}.)", JobTitle, OriginalFileName, PageIndex, JobRank, Status);
        }

        #endregion

        [DataMember]
        public bool UseSpecialDemoStamp { get; set; }
    }

    /// <summary>
    /// IsReference makes an instance shared by several print objects serialize once and come back
    /// as one shared instance.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoPrintObjectCoreDetail
    {
        [DataMember]
        public virtual long Id { get; set; }

        [DataMember]
        public virtual string PgfFileName { get; set; }

        [DataMember]
        public virtual string LocalFileName { get; set; }

        [DataMember]
        public virtual string PrinterReturnInfoFile { get; set; }

        /// <summary>
        /// Not a DataMember and has no setter, so its entries are not serialized. Because
        /// deserialization skips field initializers, an empty dictionary is created on first read.
        /// </summary>
        public Dictionary<string, string> AuxiliaryFiles
        {
            get { return _AuxiliaryFiles ?? (_AuxiliaryFiles = new Dictionary<string, string>()); }
        }
        private Dictionary<string,string> _AuxiliaryFiles = new Dictionary<string,string>();
    }
}

#region Includes  

using System;
using System.Configuration;
using System.Deployment.Application;
using System.IO;
using System.Runtime.Serialization;
using De.Lantavo.Client.Common;
using De.DorraRo;

#endregion

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    ///     contains common setting for the DORRELOR ImagePro Client and is used with serialization.
    /// </summary>
    [DataContract]
    public class LantavoImageProClientSetting : LantavoWpfClientSettingBase
    {
        #region Static Fields and Constants 

        /// <summary>Default value to use if no setting is given. 0 = No Active Scanner = ScannerIDAktivScanner is set to 0.</summary>
        private const Int32 ACTIVE_SCANNER_ID_NO = 0;

        /// <summary>Default value to use if no setting is given. 300 == constant AktivScanner = ScannerIDAktivScanner is set to 300.</summary>
        private const Int32 ACTIVE_SCANNER_ID_DEMO = 300;

        /// <summary>Default-Scannerid if DORRELOR2300 scanner is used = ScannerIDAktivScanner is set to k2300.</summary>
        private const Int32 ACTIVE_SCANNER_ID_DORRELOR2300 = 538;

        /// <summary>Default-Scannerid if DORRELOR720 scanner is used.</summary>
        private const Int32 ACTIVE_SCANNER_ID_DORRELOR720 = 574;

        /// <summary>
        /// Used both as the field initialiser and in SetDefaultValues, so a settings file without
        /// an ActiveScannerId entry ends up with this id.
        /// </summary>
        private const Int32 ACTIVE_SCANNER_ID_DEFAULT = ACTIVE_SCANNER_ID_DORRELOR720;

        /// <summary>Default scanner id if the application is network deployed.</summary>
        private const Int32 ACTIVE_SCANNER_ID_DEFAULT_CLICKONCE = 0;

        /// <summary>Contains Default-Value for the StaticScannerDirectory.</summary>
        private const String STATIC_SCANNER_DIRECTORY_DEFAULT = "StaticScanner";

        /// <summary>Default value to use if no setting is given.</summary>
        private const LantavoUserInterfaceMode USER_INTERFACE_MODE_DEFAULT = LantavoUserInterfaceMode.SingleJob;

        /// <summary>Default value to use if no setting is given.</summary>
        private const Boolean IS_RENAME_TAB_POSSIBLE_DEFAULT = false;

        /// <summary>Default value to use if no setting is given.</summary>
        private const Int32 NAMING_SCHEMA_COUNTER_DEFAULT = 1;

        /// <summary>Default value to use if no setting is given.</summary>
        private const Boolean SHOW_OVERWRITE_WARNING_DEFAULT = true;

        /// <summary>Default value to use if no setting is given.</summary>
        private const Boolean START_BUTTON_ENABLED_DEFAULT = false;

        /// <summary>Default value to use if no setting is given.</summary>
        private const LantavoScanSpeed SCAN_SPEED_DEFAULT = LantavoScanSpeed.DoubleSpeed;

        /// <summary>Default for the scanCounter.</summary>
        private const Int32 SCAN_COUNTER_DEFAULT = 1;

        /// <summary>Default for the copyCounter.</summary>
        private const Int32 COPY_COUNTER_DEFAULT = 1;

        /// <summary>Default value for StampImagePath.</summary>
        private const String STAMP_IMAGE_PATH_DEFAULT = "StampImages";

        /// <summary>Default value for iccFilePath.</summary>
        private const String ICC_FILE_PATH_DEFAULT = "ICC";

        /// <summary>Default value for accountingLogDirectory property.</summary>
        private const String ACCOUNTING_LOG_DIRECTORY_DEFAULT = "LogDir";

        #endregion

        #region Constructors 

        /// <summary>
        /// Field initialisers and this constructor cover a newly created object; the
        /// DataContractSerializer does not run constructors, so a deserialised instance gets its
        /// defaults from SetDefaultValues instead.
        /// </summary>
        public LantavoImageProClientSetting()
        {
            // The three folder paths below start out relative and are only made rooted when
            // MakePathsRootedAndCreateDirectories runs after a load or create.
            StaticScannerDirectory = STATIC_SCANNER_DIRECTORY_DEFAULT;
            StampImagePath = STAMP_IMAGE_PATH_DEFAULT;
            IccFilePath = ICC_FILE_PATH_DEFAULT;
            AccountingLogDirectory = ACCOUNTING_LOG_DIRECTORY_DEFAULT;
        }

        #endregion

        #region Overrides of LantavoClientSetingBase


        /// <summary>
        /// Describes where the settings file is stored (the ApplicationData special folder, file
        /// "DORRELOR_ImagePro.dat") and which connection settings apply when a new file has to be
        /// created.
        /// </summary>
        public override LantavoClientSettingStaticData GetExternalInitializationData()
        {
            return new LantavoClientSettingStaticData(
                LantavoClientTypes.RichClient,
                Environment.SpecialFolder.ApplicationData,
                "DORRELOR ImagePro",
                "DORRELOR_ImagePro.dat",
                false,
                null,
                ccs =>
                {
                    // The lambda runs on the connection settings of a freshly built setting and
                    // adds one template entry each for copy and scan jobs.
                    ccs.ClientConnectionType = LantavoClientConnectionType.OnlineOfflineAuto;
                    ccs.UseSecuredConnection = false;
                    ccs.TemplateSettings.Add(new LantavoClientTemplateSetting(LantavoJobTypes.Copy, LantavoTemplateType.RemoteOrLocal));
                    ccs.TemplateSettings.Add(new LantavoClientTemplateSetting(LantavoJobTypes.Scan, LantavoTemplateType.RemoteOrLocal));
                });
        }

        /// <summary>
        /// Shared by both the load and the create path. Each value from the application config
        /// overrides the current one, and the current value is passed in as the fallback, so a
        /// missing key leaves the value unchanged.
        /// </summary>
        private void UpdateFromDefaultDataAfterLoadOrCreate(AppSettingsReader reader)
        {
            StaticScannerDirectory = LantavoNewTools.ReadNonEnumValue(reader, "StaticScannerDirectory", StaticScannerDirectory);
            UserInterfaceMode = LantavoNewTools.ReadEnumValue(reader, UserInterfacePropertyName, UserInterfaceMode);
            IsRenamePossible = LantavoNewTools.ReadNonEnumValue(reader, IsRenamePossiblePropertyName, IsRenamePossible);
            NamingSchemaCounter = LantavoNewTools.ReadNonEnumValue(reader, NamingSchemaCounterPropertyName, NamingSchemaCounter);
            ShowOverwriteWarning = LantavoNewTools.ReadNonEnumValue(reader, ShowOverwriteWarningPropertyName, ShowOverwriteWarning);
            ActiveScannerId = LantavoNewTools.ReadNonEnumValue(reader, ActiveScannerIdPropertyName, ActiveScannerId);
            StartButtonEnabled = LantavoNewTools.ReadNonEnumValue(reader, StartButtonEnabledPropertyName, StartButtonEnabled);
            ScanSpeed = LantavoNewTools.ReadEnumValue(reader, ScanSpeedPropertyName, ScanSpeed);

            // These paths may still be relative here; the configured value replaces them before
            // the call below roots them.
            StampImagePath = LantavoNewTools.ReadNonEnumValue(reader, "StampImagePath", StampImagePath);
            IccFilePath = LantavoNewTools.ReadNonEnumValue(reader, "IccFilePath", IccFilePath);
            AccountingLogDirectory = LantavoNewTools.ReadNonEnumValue(reader, "AccountingLogDirectory", AccountingLogDirectory);

            ScanCounter = LantavoNewTools.ReadNonEnumValue(reader, ScanCounterPropertyName, ScanCounter);
            CopyCounter = LantavoNewTools.ReadNonEnumValue(reader, "CopyCounter", CopyCounter);

            // This writes to LantavoPreviewSetting and not to this instance, so the value is not
            // stored in this settings file.
            LantavoPreviewSetting.EnableUpscaleDownscalePreviewMode = LantavoNewTools.ReadNonEnumValue(
                reader,
                "EnableUpscaleDownscalePreviewMode", LantavoPreviewSetting.EnableUpscaleDownscalePreviewMode);

            // This must run last so that paths read from the config are rooted and their
            // directories exist before anything uses them.
            MakePathsRootedAndCreateDirectories();
        }

        /// <summary>
        /// Relative paths are resolved against LantavoClientSetting.DataDirectoryPath; already
        /// rooted paths are left as they are. For example, "ICC" becomes &lt;data
        /// directory&gt;\ICC.
        /// </summary>
        private void MakePathsRootedAndCreateDirectories()
        {
            StampImagePath = LantavoNewTools.GetRootedPath(StampImagePath, LantavoClientSetting.DataDirectoryPath);

            LantavoNewTools.CheckOrCreateDirectory(StampImagePath);
            // The stamp folder always gets "system" and "user" subfolders.
            LantavoNewTools.CheckOrCreateDirectory(Path.Combine(StampImagePath, "system"));
            LantavoNewTools.CheckOrCreateDirectory(Path.Combine(StampImagePath, "user"));

            IccFilePath = LantavoNewTools.GetRootedPath(IccFilePath, LantavoClientSetting.DataDirectoryPath);

            LantavoNewTools.CheckOrCreateDirectory(IccFilePath);

            AccountingLogDirectory = LantavoNewTools.GetRootedPath(AccountingLogDirectory, LantavoClientSetting.DataDirectoryPath);

            LantavoNewTools.CheckOrCreateDirectory(AccountingLogDirectory);
        }


        /// <summary>
        /// Runs before the members are filled in during deserialisation, because constructors and
        /// field initialisers are skipped then. Any member that is missing from an older file keeps
        /// the default assigned here.
        /// </summary>
        [OnDeserializing]
        private void SetDefaultValues(StreamingContext c)
        {
            // StaticScannerDirectory, StampImagePath, IccFilePath and AccountingLogDirectory have
            // no DataMember attribute, so these defaults are what survive a load until the config
            // reader overrides them.
            StaticScannerDirectory = STATIC_SCANNER_DIRECTORY_DEFAULT;
            UserInterfaceMode = USER_INTERFACE_MODE_DEFAULT;
            IsRenamePossible = IS_RENAME_TAB_POSSIBLE_DEFAULT;
            NamingSchemaCounter = NAMING_SCHEMA_COUNTER_DEFAULT;
            ShowOverwriteWarning = SHOW_OVERWRITE_WARNING_DEFAULT;
            ActiveScannerId = ACTIVE_SCANNER_ID_DEFAULT;
            StartButtonEnabled = START_BUTTON_ENABLED_DEFAULT;
            ScanSpeed = SCAN_SPEED_DEFAULT;
            ScanCounter = SCAN_COUNTER_DEFAULT;
            CopyCounter = COPY_COUNTER_DEFAULT;
            StampImagePath = STAMP_IMAGE_PATH_DEFAULT;
            IccFilePath = ICC_FILE_PATH_DEFAULT;
            AccountingLogDirectory = ACCOUNTING_LOG_DIRECTORY_DEFAULT;
        }

        /// <summary>
        /// The base update runs first, then the properties specific to this class are applied on
        /// top of it.
        /// </summary>
        protected override void UpdateFromDefaultDataAfterLoad(AppSettingsReader reader)
        {
            base.UpdateFromDefaultDataAfterLoad(reader);
            UpdateFromDefaultDataAfterLoadOrCreate(reader);
        }

        [LantavoTraceEntryExit]
        protected override void UpdateFromDefaultDataAfterCreate(AppSettingsReader reader)
        {
            base.UpdateFromDefaultDataAfterCreate(reader);
            UpdateFromDefaultDataAfterLoadOrCreate(reader);
            // In a ClickOnce deployment the active scanner id set just above is replaced by
            // "ActiveScannerIdClickOnce", which falls back to 0 (no active scanner). This applies
            // only to newly created settings, not loaded ones.
            if (LantavoNewTools.IsWindows() && IsNetworkDeployed())
            {
                ActiveScannerId = LantavoNewTools.ReadNonEnumValue(reader, "ActiveScannerIdClickOnce", ACTIVE_SCANNER_ID_DEFAULT_CLICKONCE);
            }
        }

        /// <summary>Whether the program runs as a ClickOnce deployment (read on Windows only: the deployment types exist there).</summary>
        private static bool IsNetworkDeployed()
        {
            return ApplicationDeployment.IsNetworkDeployed;
        }

        #endregion

        #region Public Properties 

        #region ActiveScannerId Property

        public const String ActiveScannerIdPropertyName = "ActiveScannerId";
        private Int32 _activeScannerId = ACTIVE_SCANNER_ID_DEFAULT;

        /// <summary>Gets or sets id of the active scanner which will be activated on GFF side</summary>
        [DataMember]
        public Int32 ActiveScannerId
        {
            get { return _activeScannerId; }
            set
            {
                // Setting an equal value raises no PropertyChanged; the other properties follow
                // the same rule.
                if (_activeScannerId != value)
                {
                    _activeScannerId = value;
                    OnPropertyChanged(ActiveScannerIdPropertyName);
                }
            }
        }

        #endregion

        #region IsRenamePossible Property

        public const String IsRenamePossiblePropertyName = "IsRenamePossible";
        private Boolean _isRenamePossible;

        [DataMember(IsRequired = false)]
        public Boolean IsRenamePossible
        {
            get { return _isRenamePossible; }
            set
            {
                if (value != _isRenamePossible)
                {
                    _isRenamePossible = value;
                    OnPropertyChanged(IsRenamePossiblePropertyName);
                }
            }
        }

        #endregion

        #region StartButtonEnabled Property

        public const String StartButtonEnabledPropertyName = "StartButtonEnabled";
        /// <summary>
        /// SetDefaultValues and the constant default use false, while a newly constructed instance
        /// starts with true.
        /// </summary>
        private Boolean _startButtonEnabled = true;

        [DataMember]
        public Boolean StartButtonEnabled
        {
            get { return _startButtonEnabled; }
            set
            {
                if (value != _startButtonEnabled)
                {
                    _startButtonEnabled = value;
                    OnPropertyChanged(StartButtonEnabledPropertyName);
                }
            }
        }

        #endregion

        #region ScanSpeed Property

        public const String ScanSpeedPropertyName = "ScanSpeed";

        private LantavoScanSpeed _scanSpeed = SCAN_SPEED_DEFAULT;

        /// <summary>Speed of the Scanner if supported (DORRELOR8000 and l2400)</summary>
        [DataMember]
        public LantavoScanSpeed ScanSpeed
        {
            get { return _scanSpeed; }
            set
            {
                if (value != _scanSpeed)
                {
                    _scanSpeed = value;
                    OnPropertyChanged(ScanSpeedPropertyName);
                }
            }
        }

        #endregion

        #region JpegQuality Property

        /// <remarks>
        ///     Once we removed the deprecated DORRELOR2300 mechanisms that use this property, we can also remove this property without hesitation. The property is not
        ///     visible for reading or writing in the RichClient and will not survive an update/reload of the RichClient setting file. Therefore this property can
        ///     also be removed at this time.
        /// </remarks>
        [Obsolete("Removed with 2.1. Kept as protected to make sure old setting files can still be read.")]
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        protected Byte JpegQuality { get; set; }

        #endregion

        #region UserInterfaceMode Property

        public const String UserInterfacePropertyName = "UserInterfaceMode";
        /// <summary>
        /// There is no initialiser here, so a newly constructed instance holds the enum's zero
        /// value until a reader or SetDefaultValues assigns SingleJob.
        /// </summary>
        private LantavoUserInterfaceMode _userInterfaceMode;

        /// <summary>Default mode on loading image pro client</summary>
        [DataMember]
        public LantavoUserInterfaceMode UserInterfaceMode
        {
            get { return _userInterfaceMode; }
            set
            {
                if (value != _userInterfaceMode)
                {
                    _userInterfaceMode = value;
                    OnPropertyChanged(UserInterfacePropertyName);
                }
            }
        }

        #endregion

        #region StaticScannerDirectory Property

        /// <summary>The static scanner directory. Content is not persistent.</summary>
        public String StaticScannerDirectory { get; set; }

        #endregion

        #region NamingSchemaCounter Property

        public const String NamingSchemaCounterPropertyName = "NamingSchemaCounter";
        /// <summary>
        /// Without an initialiser, a newly constructed instance starts at 0, while a deserialised
        /// one starts at the default of 1.
        /// </summary>
        private Int32 _namingSchemaCounter;

        /// <summary>
        ///     Counter of used value in naming schema file part.
        /// </summary>
        [DataMember]
        public Int32 NamingSchemaCounter
        {
            get { return _namingSchemaCounter; }
            set
            {
                if (value != _namingSchemaCounter)
                {
                    _namingSchemaCounter = value;
                    OnPropertyChanged(NamingSchemaCounterPropertyName);
                }
            }
        }

        #endregion

        #region ShowOverwriteWarning Property

        public const String ShowOverwriteWarningPropertyName = "ShowOverwriteWarning";
        private Boolean _showOverwriteWarning = SHOW_OVERWRITE_WARNING_DEFAULT;

        /// <summary>
        ///     Whether a warning is shown before overwriting.
        /// </summary>
        [DataMember]
        public Boolean ShowOverwriteWarning
        {
            get { return _showOverwriteWarning; }
            set
            {
                if (value != _showOverwriteWarning)
                {
                    _showOverwriteWarning = value;
                    OnPropertyChanged(ShowOverwriteWarningPropertyName);
                }
            }
        }

        #endregion

        #region ScanCounter Property

        public const String ScanCounterPropertyName = "ScanCounter";
        private Int32 _scanCounter;

        /// <summary>
        ///     Counter for scans.
        /// </summary>
        [DataMember]
        public Int32 ScanCounter
        {
            get { return _scanCounter; }
            set
            {
                if (value != _scanCounter)
                {
                    _scanCounter = value;
                    OnPropertyChanged(ScanCounterPropertyName);
                }
            }
        }

        #endregion

        #region CopyCounter Property

        private Int32 _copyCounter;

        /// <summary>
        ///     Counter for copies.
        /// </summary>
        [DataMember]
        public Int32 CopyCounter
        {
            get { return _copyCounter; }
            set
            {
                if (value != _copyCounter)
                {
                    _copyCounter = value;
                    // Uses a literal name, unlike the other properties; it has to stay equal to
                    // the property name for bindings to update.
                    OnPropertyChanged("CopyCounter");
                }
            }
        }

        #endregion

        public String StampImagePath { get; set; }

        ///<summary>
        /// Directory for ICC Profile Files may be relative or absolute.
        ///</summary>
        public String IccFilePath { get; set; }

        /// <summary>
        ///     Directory for accounting log files.
        /// </summary>
        public String AccountingLogDirectory { get; set; }

        #endregion
    }
}

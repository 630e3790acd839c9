namespace De.Lantavo.Server
{
    using De.DorraRo;
    using De.DorraRo.Model;

    /// <summary>
    /// All settings of the server: the static ones of the configuration file (databases, directories, graphics
    /// engine, web server, ...), the dynamic ones and the system setting. Relative directories are taken
    /// relative to the server's data directory.
    /// </summary>
    public class LantavoServerSetting
    {
        public LantavoServerSetting()
        {
            this.ServerSettingDynamic = new LantavoServerSettingDynamic();
            this.SystemSetting = new LantavoSystemSetting();
            this.SystemSettingStatic = new LantavoSystemSettingStatic();
        }

        /// <summary>
        /// Whether this process hosts the server as a service (an online server or the offline server's host).
        /// </summary>
        public static bool ApplicationIsServerService { get; set; }

        public LantavoServerSettingDynamic ServerSettingDynamic { get; private set; }

        public LantavoSystemSetting SystemSetting { get; private set; }

        public LantavoSystemSettingStatic SystemSettingStatic { get; private set; }

        #region Databases

        /// <summary>
        /// The SQL Server instance of the job and accounting databases; empty for the SQLite databases in the
        /// database directory.
        /// </summary>
        public string DataSource { get; set; } = string.Empty;

        public string JobDatabaseName { get; set; } = "LantavoJobs";

        public string AccountingDatabaseName { get; set; } = "LantavoAccounting";

        #endregion

        #region Directories

        public string DatabaseDirectory { get; set; } = "Database";

        public string FilePoolDirectory { get; set; } = "FilePool";

        public string PreviewDirectory { get; set; } = "Preview";

        public string JobDataDirectory { get; set; } = "JobData";

        public string JobTicketDebugDirectory { get; set; } = "JobTicketDebug";

        public string JobTicketImportDirectory { get; set; } = "JobTicketImport";

        public string PrinterDirectory { get; set; } = "Printer";

        public string StaticPrinterDirectory { get; set; } = "StaticPrinter";

        public string ScannerDirectory { get; set; } = "Scanner";

        public string StaticScannerDirectory { get; set; } = "StaticScanner";

        public string UpdateRepository { get; set; } = "UpdateRepository";

        public string PluginDirectory { get; set; } = "Plugins";

        public string ResourceDirectory { get; set; } = "Resource";

        public string AccountingLogDirectory { get; set; } = "AccountingLog";

        public string MailboxDirectory { get; set; } = "Mailbox";

        #endregion

        #region Graphics engine

        public string GraphicsEngineDataPath { get; set; } = "GraphicsEngine";

        /// <summary>
        /// Where the graphics engine writes its debug output; empty for none.
        /// </summary>
        public string GraphicsEngineDebugPath { get; set; } = string.Empty;

        /// <summary>
        /// The number of graphics engines that run side by side; below 1 for one per processor.
        /// </summary>
        public int NumberOfGffThreads { get; set; }

        public bool GffVerboseMode { get; set; }

        public bool GffKillIdleGraphicsEngines { get; set; }

        public int MaximumTextRenderSize { get; set; } = 2000;

        public bool UseCheckGamutEx { get; set; }

        public bool UseGsFontMapFile { get; set; }

        public string PdfFontName { get; set; } = "Arial";

        #endregion

        #region Web server and ClickOnce clients

        public int WebserverPort { get; set; } = 8080;

        public string WebContent { get; set; } = "WebContent";

        public string ClickOncePrintProFolderName { get; set; } = string.Empty;

        public string ClickOncePrintProApplicationName { get; set; } = string.Empty;

        public string ClickOnceTrackFolderName { get; set; } = string.Empty;

        public string ClickOnceTrackApplicationName { get; set; } = string.Empty;

        public string ClickOnceStatusFolderName { get; set; } = string.Empty;

        public string ClickOnceStatusApplicationName { get; set; } = string.Empty;

        public string ClickOnceImageProFolderName { get; set; } = string.Empty;

        public string ClickOnceImageProApplicationName { get; set; } = string.Empty;

        /// <summary>
        /// The thumbprint of the service certificate; empty for none.
        /// </summary>
        public string CertificateThumbprint { get; set; } = string.Empty;

        #endregion

        #region Jobs, transfers, mailboxes and printers

        /// <summary>
        /// The interval in milliseconds in which the job managers look for work.
        /// </summary>
        public int JobManagerPollingInterval { get; set; } = 30000;

        /// <summary>
        /// The size in bytes of one package of a file transfer.
        /// </summary>
        public int UploadPackageSize { get; set; } = 1024 * 1024;

        public LantavoLocalFileTransmissionMode LocalFileTransmissionMode { get; set; } = LantavoLocalFileTransmissionMode.Disk;

        /// <summary>
        /// How long in milliseconds an authentication of a mailbox stays valid.
        /// </summary>
        public int MailboxAuthenticationTimer { get; set; } = 600000;

        public string AutoDetectionSpecificModuleName { get; set; } = string.Empty;

        public string AutoDetectionSpecificModelName { get; set; } = string.Empty;

        /// <summary>
        /// The delay in milliseconds before printers are detected.
        /// </summary>
        public int AutoDetectionDelay { get; set; }

        public bool AutoDetectionFallback { get; set; }

        #endregion
    }
}

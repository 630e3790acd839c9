namespace De.Lantavo.Server
{
    using System;
    using System.IO;

    using De.DorraRo;
    using De.DorraRo.Model;

    using Ninject;

    /// <summary>
    /// Keeps the licence of the server. This installation has no licence source: no feature is licensed, the licence
    /// is neither valid nor activated, and a key code sent by a client is stored (file "keycode.txt" in the database
    /// folder) without licensing anything.
    /// </summary>
    public sealed class LantavoLicenseManager : ILantavoLicenseManager
    {
        #region Constants
        private const string _KeyCodeFileName = "keycode.txt";
        #endregion

        #region Private Fields
        private readonly string _keyCodeFilePath;
        private readonly object _lock = new object();
        private string _keyCode;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoLicenseManager"/> class.
        /// </summary>
        [Inject]
        public LantavoLicenseManager(ILantavoSettingManager settingManager)
        {
            if (settingManager == null) throw new ArgumentNullException("settingManager");

            this._keyCodeFilePath = Path.Combine(settingManager.ServerSetting.DatabaseDirectory, _KeyCodeFileName);
            this._keyCode = File.Exists(this._keyCodeFilePath) ? File.ReadAllText(this._keyCodeFilePath) : null;
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised after a licence update.
        /// </summary>
        public event EventHandler<LantavoLicenseChangedEventArgs> LicenseChanged;
        #endregion

        #region Properties
        /// <summary>
        /// The serial number of the host printer the licence is bound to.
        /// </summary>
        public int Psn { get; set; }

        /// <summary>
        /// Always false: there is no licence source.
        /// </summary>
        public bool IsValidLicense
        {
            get { return false; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Reads the licence again; it stays without any licensed feature.
        /// </summary>
        public void UpdateLicense()
        {
            LantavoTracer.TraceInfo("No licence source: no feature is licensed.");
            this.LicenseChanged.Raise(this, new LantavoLicenseChangedEventArgs());
        }

        /// <summary>
        /// Stores the key code and reads the licence again; the key code licenses nothing.
        /// </summary>
        public void UpdateLicense(string keyCode)
        {
            lock (this._lock)
            {
                this._keyCode = keyCode;
                File.WriteAllText(this._keyCodeFilePath, keyCode ?? string.Empty);
            }

            this.UpdateLicense();
        }

        /// <summary>
        /// Always false: no feature is licensed.
        /// </summary>
        public bool IsFeatureLicensed(int index)
        {
            return false;
        }

        /// <summary>
        /// Always false: the licence is not activated.
        /// </summary>
        public bool IsActivated()
        {
            return false;
        }

        /// <summary>
        /// The licence data: no feature licensed.
        /// </summary>
        public LantavoKeyCodeData GetLicenseData()
        {
            return new LantavoKeyCodeData();
        }
        #endregion
    }
}

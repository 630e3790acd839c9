/*
 * Keeps the server's configuration in memory and on disk. On first access it builds the server
 * setting by layering built-in defaults, app.config values and two serialized files in the server
 * data directory; if a legacy file is present, that file is read instead, migrated once and then
 * deleted. Changes arrive through the Update methods or through PropertyChanged on the loaded
 * setting objects. They are merged into the cached instances, written back by Save and announced
 * through the session manager's AddChangeInfoToAllClients. The class also reads and applies the
 * machine's IPv4/IPv6 network configuration, reads and sets the system time and time zone, creates
 * a self-signed machine certificate and re-signs ClickOnce manifests. Every public method except
 * GetDomainInformation, GetStaticValuesFromAppSettings and Dispose throws ObjectDisposedException
 * after Dispose.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Linq;
using CERTENROLLLib;
using De.DorraRo;
using De.DorraRo.Localization;
using De.DorraRo.Model;
using De.DorraRo.SystemTool;
using Microsoft.Build.Tasks;
using Microsoft.Build.Tasks.Deployment.ManifestUtilities;
using Ninject;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Stores the settings for the print manager.
    /// </summary>
    public sealed class LantavoSettingManager : ILantavoSettingManager, ILantavoWorkflowSettingsProvider, IDisposable
    {
        #region Fields

        /// <summary>
        /// File name of the legacy settings file. GetServerLegacySettingFilePath falls back to it
        /// when the "ServerSettingFile" app setting is empty or holds invalid file name characters.
        /// LoadOldSettingFile deletes this file after it has migrated its contents.
        /// </summary>
        private const string _defaultServerLegacySettingFile = "PrintManagementSetting.dat";

        /// <summary>
        /// Default file names for the two files that Save writes: the system setting and the
        /// dynamic server setting. They are used whenever the "SystemSettingFile" or "SettingFile"
        /// app setting is missing or unusable, and they are always placed inside
        /// ServerDataDirectory.
        /// </summary>
        private const string _defaultSystemSettingFile = "PrintManagementSystemSetting.dat";
        private const string _defaultServerSettingFile = "PrintManagementServerSetting.dat";
        /// <summary>
        /// Folder names used when the "ServerDataDirectory" app setting gives no usable value. The
        /// service folder lives under the machine-wide CommonApplicationData folder and the offline
        /// folder under the per-user ApplicationData folder.
        /// </summary>
        private const string _defaultServerDataDirectory = "PrintManagementService";
        private const string _defaultOfflineDataDirectory = "PrintManagementOffline";

        /// <summary>
        /// Set once in the constructor and never replaced. After each Update method it is used to
        /// tell every connected client which kind of setting changed.
        /// </summary>
        private readonly ILantavoSessionManager _sessionManager;

        /// <summary>
        /// Filled lazily by NetworkSetting; RefreshNetworkSetting later merges fresh values into
        /// this same instance instead of replacing it.
        /// </summary>
        private LantavoNetworkSetting _networkSetting;
        /// <summary>
        /// Null until ServerSetting is first read. That first read loads the settings and attaches
        /// the two PropertyChanged handlers, so every other member that touches this field assumes
        /// that read has already happened.
        /// </summary>
        private LantavoServerSetting _serverSetting;
        /// <summary>
        /// Created on the first read of ScanCounter, either from the counter file or as a new empty
        /// counter.
        /// </summary>
        private LantavoScanCounter _scanCounter;
        /// <summary>
        /// Path of the scan counter file. It is assigned only inside the ScanCounter getter, which
        /// is why UpdateScanCounter reads ScanCounter before it serializes to this path.
        /// </summary>
        private string _scanCounterFile;
        /// <summary>
        /// Built once on first access, with one entry for every value of
        /// LantavoStandardPreviewSize.
        /// </summary>
        private Dictionary<LantavoStandardPreviewSize, LantavoPixelSize> _standardPreviewSizeDictionary;
        /// <summary>
        /// Null until CurrentCulture is first read or the touch client's DefaultLanguage changes;
        /// SetCurrentCulture is the only code that assigns it.
        /// </summary>
        private CultureInfo _currentCulture;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoSettingManager"/> class.
        /// </summary>
        /// <param name="sessionManager"> The session manager.</param>
        /// <param name="providers">The providers.</param>
        /// <param name="serverType">Type of the server.</param>
        [Inject]
        [LantavoTraceEntryExit]
        public LantavoSettingManager(ILantavoSessionManager sessionManager, ILantavoProviders providers, LantavoServerType serverType)
        {
            // Both dependencies are required. The session manager is kept for change notices, and
            // the providers object is only used to register this instance.
            if (sessionManager == null) { throw new ArgumentNullException("sessionManager"); }

            if (providers == null) { throw new ArgumentNullException("providers"); }

            _sessionManager = sessionManager;
            // ServerType decides, through LantavoNewToolsPortable.IsOffline, whether
            // ServerDataDirectory resolves to the offline per-user folder or the machine-wide
            // service folder.
            ServerType = serverType;

            // Registers this instance as the workflow setting provider, so code using the
            // providers object reads WorkflowSetting from here.
            providers.WorkflowSettingProvider = this;
        }

        #endregion Constructors

        #region Eventhandling

        /// <summary>
        /// Occurs when [server time changed].
        /// </summary>
        public event EventHandler<EventArgs> ServerTimeChanged;

        /// <summary>
        /// Called when [server time changed].
        /// </summary>
        [LantavoTraceEntryExit]
        private void OnServerTimeChanged()
        {
            // Copying the delegate to a local first means a handler that unsubscribes between the
            // null check and the call cannot cause a NullReferenceException.
            EventHandler<EventArgs> serverTimeChanged = ServerTimeChanged;
            if (serverTimeChanged != null)
            {
                serverTimeChanged(this, EventArgs.Empty);
            }
        }

        #endregion Eventhandling

        #region Properties

        /// <summary>
        /// Gets the type of the server.
        /// </summary>
        /// <value> The type of the server.</value>
        public LantavoServerType ServerType { get; private set; }

        /// <summary>
        /// An empty string marks "not yet computed". GetServerDataDirectory never returns an empty
        /// value, so the lookup runs only once per instance.
        /// </summary>
        private string _serverDataDirectory = string.Empty;

        /// <summary>
        /// Gets the server data directory.
        /// </summary>
        /// <value> The server data directory.</value>
        public string ServerDataDirectory
        {
            get
            {
                if (string.IsNullOrEmpty(_serverDataDirectory))
                {
                    // Resolved from app.config on first use. Every settings file path and every
                    // relative directory setting is built on top of this value.
                    _serverDataDirectory = GetServerDataDirectory(LantavoNewToolsPortable.IsOffline(ServerType));
                }

                return _serverDataDirectory;
            }
        }

        /// <summary>
        /// Gets the network settings.
        /// </summary>
        /// <returns>The <see cref="LantavoNetworkSetting"/> that were retrieved.</returns>
        public LantavoNetworkSetting NetworkSetting
        {
            get
            {
                if (_networkSetting == null)
                {
                    // Reads the live adapter configuration only once. Later changes reach callers
                    // only through RefreshNetworkSetting, which SetNetworkSetting calls at its
                    // end.
                    _networkSetting = ReadNetworkSetting();
                }

                return _networkSetting;
            }
        }

        /// <summary>
        /// Answers the workflow setting provider interface. It reads the field directly and does
        /// not trigger a load, so it returns null until ServerSetting has been read at least once.
        /// </summary>
        public LantavoWorkflowSetting WorkflowSetting
        {
            get
            {
                return _serverSetting?.SystemSetting?.WorkflowSetting;
            }
        }

        /// <summary>
        /// Gets the server setting.
        /// </summary>
        /// <value>The server setting.</value>
        public LantavoServerSetting ServerSetting
        {
            get
            {
                if (_serverSetting == null)
                {
                    // Load builds the complete setting, including any legacy migration. The two
                    // subscriptions that follow are made only on this first read, because later
                    // reads find the field already set.
                    _serverSetting = Load();
                    // With this handler attached, any change to a dynamic server value, such as
                    // KeyCode or IsJobManagerPaused, is saved to disk immediately.
                    _serverSetting.ServerSettingDynamic.PropertyChanged += ServerSettingDynamic_PropertyChanged;
                    // With this handler attached, changing the touch client's DefaultLanguage
                    // updates CurrentCulture without reloading anything.
                    _serverSetting.SystemSetting.TouchClientSetting.PropertyChanged += TouchClientSetting_PropertyChanged;
                }

                return _serverSetting;
            }
        }

        /// <summary>
        /// Gets the scan counter.
        /// </summary>
        /// <value> The scan counter.</value>
        public LantavoScanCounter ScanCounter
        {
            get
            {
                if (_scanCounter == null)
                {
                    // The counter file lives next to the databases. For example, a
                    // DatabaseDirectory of D:\Data\Db gives D:\Data\Db\scandata.ctr. Reading
                    // ServerSetting here may trigger the full settings load.
                    _scanCounterFile = Path.Combine(ServerSetting.DatabaseDirectory, "scandata.ctr");
                    if (File.Exists(_scanCounterFile))
                    {
                        try
                        {
                            _scanCounter = LantavoXmlManager.DeserializeFrom<LantavoScanCounter>(_scanCounterFile);
                        }
                        catch (SerializationException eser)
                        {
                            // A corrupt counter file is only traced. The counter then starts
                            // empty, and the next UpdateScanCounter overwrites the file. Other
                            // exception types are not caught here and propagate to the caller.
                            LantavoTracer.TraceExceptionMessageAndType(eser);
                            _scanCounter = null;
                        }
                    }

                    // Covers both a missing file and a file that could not be deserialized.
                    if (_scanCounter == null)
                    {
                        _scanCounter = new LantavoScanCounter();
                    }
                }

                return _scanCounter;
            }
        }

        /// <summary>
        /// Gets the scanner firmware.
        /// </summary>
        /// <value>The scanner firmware.</value>
        public string ScannerFirmware { get; set; }

        /// <summary>
        /// Gets the scanner serial number.
        /// </summary>
        /// <value>The scanner serial number.</value>
        public string ScannerSerialNumber { get; set; }

        public Dictionary<LantavoStandardPreviewSize, LantavoPixelSize> StandardPreviewSizeDictionary
        {
            get
            {
                if (_standardPreviewSizeDictionary == null)
                {
                    // Every value of the enum becomes a key. DefaultPixelSize returns null for any
                    // value other than Small, Medium and Large, so such keys would map to null.
                    _standardPreviewSizeDictionary = Enum.GetValues(typeof(LantavoStandardPreviewSize)).
                                                         Cast<LantavoStandardPreviewSize>().
                                                         ToDictionary(s => s, s => DefaultPixelSize(s));
                }

                return _standardPreviewSizeDictionary;
            }
        }

        public CultureInfo CurrentCulture
        {
            get
            {
                if (_currentCulture == null)
                {
                    // The first read can trigger the full settings load through ServerSetting. The
                    // culture comes from the touch client's DefaultLanguage and falls back to the
                    // invariant culture.
                    SetCurrentCulture(ServerSetting.SystemSetting.TouchClientSetting);
                }

                return _currentCulture;
            }

            // Private so that the culture changes only through SetCurrentCulture, which the
            // DefaultLanguage change handler also calls.
            private set { _currentCulture = value; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Updates the system setting.
        /// </summary>
        /// <param name="setting"> The system setting.</param>
        [LantavoTraceEntryExit]
        public void UpdateSystemSetting(LantavoSystemSetting setting)
        {
            // The same disposed check opens each public operation. Calls made after Dispose fail
            // here, before any state or file is touched.
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (setting == null)
            {
                throw new ArgumentNullException("setting");
            }

            // The incoming values are merged into the already loaded system setting rather than
            // replacing it. Save then rewrites both the server setting file and the system setting
            // file.
            _serverSetting.SystemSetting.Merge(setting);
            Save(_serverSetting);

            if (_sessionManager != null)
            {
                // Clients are told only after the save, so a client that reloads on this notice
                // reads the merged values.
                _sessionManager.AddChangeInfoToAllClients(LantavoChanges.SystemSetting);
            }
        }

        /// <summary>
        /// Updates the scan counter.
        /// </summary>
        /// <param name="counter">The counter.</param>
        public void UpdateScanCounter(LantavoScanCounter counter)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (counter == null)
            {
                throw new ArgumentNullException("counter");
            }

            // Reading ScanCounter first guarantees that the counter exists and that
            // _scanCounterFile has been set; the serialization on the next line depends on both.
            ScanCounter.Merge(counter);
            // The whole merged counter is written back to the file, not just the increment that
            // was passed in.
            LantavoXmlManager.SerializeInto(_scanCounterFile, ScanCounter);
            if (_sessionManager != null)
            {
                _sessionManager.AddChangeInfoToAllClients(LantavoChanges.ScanCounter);
            }
        }

        /// <summary>
        /// Updates the scanner firmware.
        /// </summary>
        /// <param name="scannerFirmware">The scanner firmware.</param>
        public void UpdateScannerFirmware(string scannerFirmware)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            // Kept in memory only; the scanner firmware is not written to any settings file.
            ScannerFirmware = scannerFirmware;
            if (_sessionManager != null)
            {
                _sessionManager.AddChangeInfoToAllClients(LantavoChanges.ScannerFirmware);
            }
        }

        /// <summary>
        /// Updates the scanner serial number.
        /// </summary>
        /// <param name="scannerSerialNumber">The scanner serial number.</param>
        public void UpdateScannerSerialNumber(string scannerSerialNumber)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            // Like the firmware, the serial number lives only in memory and is lost when the
            // process restarts.
            ScannerSerialNumber = scannerSerialNumber;
            if (_sessionManager != null)
            {
                _sessionManager.AddChangeInfoToAllClients(LantavoChanges.ScannerFirmware);
            }
        }

        /// <summary>
        /// Creates the self signed certificate.
        /// </summary>
        /// <param name="fullyQualifiedDomainName"> The fully qualified domain name.</param>
        /// <param name="altName"> The alternative name.</param>
        /// <param name="ipV4Address"> Own IPv4 address.</param>
        /// <param name="expirationLength"> The expiration length.</param>
        /// <returns> The created self signed certificate.</returns>
        [LantavoTraceEntryExit]
        public X509Certificate2 CreateSelfSignedCertificate(string fullyQualifiedDomainName,
                                                            string altName,
                                                            byte[] ipV4Address,
                                                            TimeSpan expirationLength)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            // The subject is built as "CN=" followed by the given name. For example, "printsrv"
            // gives the subject CN=printsrv.
            CX500DistinguishedName dn = new CX500DistinguishedName();
            dn.Encode("CN=" + fullyQualifiedDomainName, X500NameFlags.XCN_CERT_NAME_STR_NONE);

            CAlternativeNames alternativeNames = new CAlternativeNames();
            // A non-blank altName becomes an RFC822 (e-mail style) alternative name. The same
            // value is later used as the certificate's friendly name.
            if (!string.IsNullOrWhiteSpace(altName))
            {
                CAlternativeName name = new CAlternativeName();
                name.InitializeFromString(AlternativeNameType.XCN_CERT_ALT_NAME_RFC822_NAME, altName);
                alternativeNames.Add(name);
            }

            // Only a four-byte array is treated as an IPv4 address; null or any other length adds
            // no IP entry. The bytes are Base64-encoded because the next call is told its raw data
            // is Base64.
            if ((ipV4Address != null) && (ipV4Address.Length == 4))
            {
                string ip4AddressString = Convert.ToBase64String(ipV4Address);
                CAlternativeName ip = new CAlternativeName();
                ip.InitializeFromRawData(AlternativeNameType.XCN_CERT_ALT_NAME_IP_ADDRESS,
                                         EncodingType.XCN_CRYPT_STRING_BASE64,
                                         ip4AddressString);
                alternativeNames.Add(ip);
            }

            CX509ExtensionAlternativeNames alternativeNamesExtension = new CX509ExtensionAlternativeNames();
            // The alternative names are encoded into a certificate extension even when the
            // collection is empty.
            alternativeNamesExtension.InitializeEncode(alternativeNames);

            // The CertEnroll private key object is created from its COM ProgID. The next lines set
            // its properties, which must all be in place before Create generates the key.
            IX509PrivateKey privateKey = (IX509PrivateKey)Activator.CreateInstance(Type.GetTypeFromProgID("X509Enrollment.CX509PrivateKey"));
            privateKey.ProviderName = "Microsoft Enhanced RSA and AES Cryptographic Provider";
            // A 2048-bit key-exchange RSA key, stored in the machine key set and marked
            // exportable; the PFX export at the end needs it to be exportable.
            privateKey.Length = 2048;
            privateKey.KeySpec = X509KeySpec.XCN_AT_KEYEXCHANGE;
            privateKey.KeyUsage = X509PrivateKeyUsageFlags.XCN_NCRYPT_ALLOW_DECRYPT_FLAG | X509PrivateKeyUsageFlags.XCN_NCRYPT_ALLOW_KEY_AGREEMENT_FLAG;
            privateKey.MachineContext = true;
            privateKey.ExportPolicy = X509PrivateKeyExportFlags.XCN_NCRYPT_ALLOW_EXPORT_FLAG;
            privateKey.Create();

            CObjectId hashingAlg = new CObjectId();
            // Selects SHA-256 as the signature hash; it is assigned to the request just before
            // Encode.
            hashingAlg.InitializeFromAlgorithmName(ObjectIdGroupId.XCN_CRYPT_HASH_ALG_OID_GROUP_ID,
                                                   ObjectIdPublicKeyFlags.XCN_CRYPT_OID_INFO_PUBKEY_ANY,
                                                   AlgorithmFlags.AlgorithmFlagsNone,
                                                   "SHA256");

            CX509CertificateRequestCertificate certificateRequest = new CX509CertificateRequestCertificate();
            // The request is built from the new private key in machine context. Using the same
            // distinguished name as subject and issuer makes the certificate self-signed.
            certificateRequest.InitializeFromPrivateKey(X509CertificateEnrollmentContext.ContextMachine, privateKey, "");
            certificateRequest.Subject = dn;
            certificateRequest.Issuer = dn;
            certificateRequest.X509Extensions.Add((CX509Extension)alternativeNamesExtension);
            // A zero expirationLength leaves NotBefore and NotAfter unset, so CertEnroll's own
            // defaults apply. For example, 365 days gives a validity from today's UTC midnight to
            // the same time 365 days later.
            if (expirationLength != TimeSpan.Zero)
            {
                certificateRequest.NotBefore = DateTime.UtcNow.Date;
                certificateRequest.NotAfter = certificateRequest.NotBefore + expirationLength;
            }
            certificateRequest.HashAlgorithm = hashingAlg;
            // Encode must run after all request properties and extensions are set, because the
            // enrollment object reads the encoded request.
            certificateRequest.Encode();

            IX509Enrollment2 enroll = (IX509Enrollment2)new CX509Enrollment();
            enroll.InitializeFromRequest(certificateRequest);
            enroll.CertificateFriendlyName = altName;
            // For a self-signed request, CreateRequest already yields the certificate.
            // InstallResponse then installs it together with its key, and
            // AllowUntrustedCertificate lets it be installed although no trusted root issued it.
            string certdata = enroll.CreateRequest(EncodingType.XCN_CRYPT_STRING_BASE64);
            enroll.InstallResponse(InstallResponseRestrictionFlags.AllowUntrustedCertificate, certdata, EncodingType.XCN_CRYPT_STRING_BASE64, "");

            // The installed certificate is exported as a PFX with an empty password, including its
            // chain. It is then loaded into an X509Certificate2 using the same empty password and
            // the machine key set.
            return new X509Certificate2(System.Convert.FromBase64String(enroll.CreatePFX("", PFXExportOptions.PFXExportChainWithRoot, EncodingType.XCN_CRYPT_STRING_BASE64)),
                                        "",
                                        X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable);
        }

        /// <summary>
        /// Reapplies the ClickOnce certificate and adjusts the manifest
        /// according to the given settings depending how the software
        /// is served.
        /// </summary>
        [LantavoTraceEntryExit]
        public void SignTheClickOnceManifest(X509Certificate2 cert)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (cert == null)
            {
                throw new ArgumentNullException("cert");
            }

            // Carries the last computed manifest folder from one loop item to the next.
            bool isHttp = true;
            string manifestPath = string.Empty;
            var clickOnceFolderData = new List<Tuple<string, string>>();
            // Each tuple pairs a ClickOnce application name (Item1) with its deployment folder
            // (Item2), for the four client applications configured in app.config.
            clickOnceFolderData.Add(new Tuple<string, string>(_serverSetting.ClickOncePrintProApplicationName, _serverSetting.ClickOncePrintProFolderName));
            clickOnceFolderData.Add(new Tuple<string, string>(_serverSetting.ClickOnceTrackApplicationName, _serverSetting.ClickOnceTrackFolderName));
            clickOnceFolderData.Add(new Tuple<string, string>(_serverSetting.ClickOnceStatusApplicationName, _serverSetting.ClickOnceStatusFolderName));
            clickOnceFolderData.Add(new Tuple<string, string>(_serverSetting.ClickOnceImageProApplicationName, _serverSetting.ClickOnceImageProFolderName));

            foreach (var item in clickOnceFolderData)
            {
                // An application with no folder configured is skipped without a trace entry.
                if (string.IsNullOrEmpty(item.Item2))
                {
                    continue;
                }

                // Every failure for one application is caught and traced below, so the remaining
                // applications are still processed.
                try
                {
                    //if PrintSet is not placed in the WebContent directory
                    //the ClickOnceManifestPath should be an absolut path
                    if (Path.IsPathRooted(item.Item2))
                    {
                        manifestPath = item.Item2;
                    }
                    else
                    {
                        // A relative folder is resolved against the WebContent folder under the
                        // process's current directory. For example, WebContent "web" and folder
                        // "print" give <current directory>\web\print.
                        manifestPath = Path.Combine(Path.Combine(Environment.CurrentDirectory, _serverSetting.WebContent), item.Item2);
                    }

                    DirectoryInfo clickOnceDir = new DirectoryInfo(manifestPath);
                    if (clickOnceDir.Exists)
                    {
                        FileInfo[] files = clickOnceDir.GetFiles();
                        FileInfo manifestFile = null;
                        // The manifest must be named exactly "<application name>.application"; the
                        // comparison is case-sensitive.
                        foreach (FileInfo file in files)
                        {
                            if (file.Name == item.Item1 + ".application")
                            {
                                manifestFile = file;
                                break;
                            }
                        }

                        if (manifestFile != null)
                        {
                            XmlDocument xmldoc = new XmlDocument();
                            // Clearing the resolver stops XmlDocument from fetching any DTD or
                            // other external resource named in the manifest.
                            xmldoc.XmlResolver = null;
                            xmldoc.Load(manifestFile.FullName);
                            // The indexers return null for a missing element. A missing root or
                            // deployment element therefore throws a NullReferenceException on this
                            // line, which the outer catch traces; only a missing
                            // deploymentProvider reaches the error branch below.
                            XmlNode deploymentProvider = xmldoc["asmv1:assembly"]["deployment"]["deploymentProvider"];
                            {
                                if (deploymentProvider != null)
                                {
                                    string currentcodebase = deploymentProvider.Attributes["codebase"].Value;
                                    // The new base address combines scheme http, the local host
                                    // name from DNS, the web server port and the escaped folder
                                    // name. For example, host srv, port 8080 and folder "Print
                                    // Pro" give host srv, port 8080 and path Print%20Pro.
                                    string newhostname = string.Format(CultureInfo.InvariantCulture, "http://{0}:{1}/{2}", 
                                                                                                        Dns.GetHostEntry("LocalHost").HostName, 
                                                                                                        _serverSetting.WebserverPort, 
                                                                                                        Uri.EscapeDataString(item.Item2));
                                    // The codebase appends the escaped application name plus
                                    // ".application" to the base address, so a name with spaces
                                    // becomes %20 in the path.
                                    string newcodebase = string.Format(CultureInfo.InvariantCulture, "{0}/{1}.application", newhostname, Uri.EscapeDataString(item.Item1));

                                    if (!currentcodebase.Equals(newcodebase) | isHttp)
                                    {
                                        LantavoTracer.TraceInfo("The manifest \"{0}\" was edited. The new path is: \"{1}\".", manifestFile.FullName, newcodebase);

                                        deploymentProvider.Attributes["codebase"].Value = newcodebase;

                                        // The edited manifest is saved before signing because
                                        // SignFile signs the file on disk; any change after
                                        // signing would break the signature.
                                        xmldoc.Save(manifestFile.FullName);
                                        SecurityUtilities.SignFile(cert, null, Path.Combine(clickOnceDir.FullName, item.Item1 + ".application"));
                                        // A setup bootstrapper is regenerated in the same folder.
                                        // It points at the new base address and lists .NET
                                        // Framework 4.5 and Windows Installer 4.5 as
                                        // prerequisites, which are taken from their vendor's site
                                        // ("HomeSite").
                                        GenerateBootstrapper bootstrapper = new GenerateBootstrapper();
                                        bootstrapper.ApplicationFile = item.Item1 + ".application";
                                        bootstrapper.ApplicationName = item.Item1;
                                        bootstrapper.ApplicationRequiresElevation = true;
                                        bootstrapper.ApplicationUrl = newhostname;
                                        bootstrapper.OutputPath = clickOnceDir.FullName;
                                        bootstrapper.BootstrapperItems = new[]
                                                                         {
                                                                                 new Microsoft.Build.Utilities.TaskItem(".NETFramework,Version=v4.5"),
                                                                                 new Microsoft.Build.Utilities.TaskItem("Microsoft.Windows.Installer.4.5"),
                                                                         };
                                        bootstrapper.ComponentsLocation = "HomeSite";
                                        // A failed bootstrapper build is only traced. The manifest
                                        // has already been rewritten and signed at this point.
                                        if (bootstrapper.Execute())
                                        {
                                            LantavoTracer.TraceInfo("A new bootstrapper was created at '{0}'.", bootstrapper.OutputPath);
                                        }
                                        else
                                        {
                                            LantavoTracer.TraceError("Could not create the new bootstrapper for '{0}'", newcodebase);
                                        }
                                    }
                                    else
                                    {
                                        LantavoTracer.TraceInfo("Changing the manifest \"{0}\" not required. The current path is: \"{1}\".", manifestFile.FullName, currentcodebase);
                                    }
                                }
                                else
                                {
                                    LantavoTracer.TraceError("The deployment node could not be found. Manifest file can not be edited.");
                                }
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceError("The manifest \"{0}\" could not be found.", item.Item1 + ".application");
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceError("The folder {0} could not be found for editing the manifest.", clickOnceDir.FullName);
                    }
                }
                catch (Exception exc)
                {
                    LantavoTracer.TraceException(exc);
                }
            }
        }

        /// <summary>
        /// Retrieves the current time setting.
        /// </summary>
        /// <returns> The <see cref="LantavoTimeSetting"/> .</returns>
        [LantavoTraceEntryExit]
        public LantavoTimeSetting RetrieveCurrentTimeSetting()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            LantavoTimeSetting result = new LantavoTimeSetting();
            // Clearing the cache makes the time zone list and TimeZoneInfo.Local reflect the
            // operating system's current state, for instance after SetServerTime has changed the
            // zone.
            TimeZoneInfo.ClearCachedData();
            var timeZones = TimeZoneInfo.GetSystemTimeZones();
            foreach (TimeZoneInfo t in timeZones)
            {
                // Each system zone is copied as a display name and id pair for the client.
                result.TimeZones.Add(new LantavoTimeZone { DisplayName = t.DisplayName, Id = t.Id });
            }

            result.CurrentTime = DateTime.Now;
            string timeZoneInfoLocalId = TimeZoneInfo.Local.Id;
            // The local zone's Id is not always one of the listed ids. In that case a listed zone
            // whose StandardName equals that Id is used instead; if none matches, the unmatched Id
            // is returned unchanged.
            if (!result.TimeZones.Any(x => x.Id.Equals(timeZoneInfoLocalId)))
            {
                var tz = timeZones.FirstOrDefault(x => x.StandardName.Equals(timeZoneInfoLocalId));
                if (tz != null)
                {
                    timeZoneInfoLocalId = tz.Id;
                    LantavoTracer.TraceInfo("The time zone {0} could only be found using the StandardName property.", timeZoneInfoLocalId);
                }
                else
                {
                    LantavoTracer.TraceError("Could not find time zone id {0} in list of time zones.", timeZoneInfoLocalId);
                }
            }

            result.CurrentTimeZoneId = timeZoneInfoLocalId;
            return result;
        }

        /// <summary>
        /// Sets the server time.
        /// </summary>
        /// <param name="time"> The time.</param>
        /// <param name="timeZoneId"> The time zone id.</param>
        [LantavoTraceEntryExit]
        public void SetServerTime(DateTime time, string timeZoneId)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            var current = RetrieveCurrentTimeSetting();
            // The time zone is changed only when the requested id differs from the current one. An
            // id missing from the system list throws before anything is changed.
            if (timeZoneId != current.CurrentTimeZoneId)
            {
                if (!current.TimeZones.Any(x => x.Id == timeZoneId))
                {
                    throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("Unknown timezone id {0}", timeZoneId));
                }

                DynamicTimeZoneInterop.SetDynamicTimeZone(TimeZoneInfo.FindSystemTimeZoneById(timeZoneId));
            }

            // The clock is set after any time zone change. ServerTimeChanged is raised only after
            // both changes have succeeded.
            SystemTimeInterop.SetTime(time);
            OnServerTimeChanged();
        }

        /// <summary>
        /// Sets the network setting.
        /// </summary>
        /// <param name="setting">The setting.</param>
        /// <returns>The result of applying the setting.</returns>
        [LantavoTraceEntryExit]
        public LantavoSystemSettingResult SetNetworkSetting(LantavoNetworkSetting setting)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (setting == null)
            {
                throw new ArgumentNullException("setting");
            }

            // Starts as Success. AddWmiResultToSettingResult folds each later step into this
            // value, so the worst failure seen so far is kept.
            LantavoSystemSettingResult result = LantavoSystemSettingResult.Success;
            LantavoWmiResult wmiResult;
            LantavoNetworkInfo networkInfo = new LantavoNetworkInfo();
            // This snapshot of the live configuration, taken before any change, is what decides
            // which steps below actually run.
            var oldSetting = NetworkSettingFromNetworkInfo(networkInfo);

            // IP address
            if (setting.IsIpAddressObtainedAutomatically)
            {
                // DHCP is activated only when switching from a static address. Requesting DHCP
                // while it is already on changes nothing here.
                if (oldSetting.IsIpAddressObtainedAutomatically != setting.IsIpAddressObtainedAutomatically)
                {
                    // need DHCP
                    wmiResult = networkInfo.ActivateDhcp();
                    result = AddWmiResultToSettingResult(wmiResult, result);

                    LantavoTracer.TraceInfo("Obtaining IP address automatically.");
                    // The adapter is read again after DHCP is switched on, so the gateway comes
                    // from the new lease. If the gateway is empty or unparsable, an empty list is
                    // passed, which leaves no gateway.
                    var cleanSetting = NetworkSettingFromNetworkInfo(new LantavoNetworkInfo());
                    var tmp = new List<IPAddress>();
                    try
                    {
                        tmp.Add(IPAddress.Parse(cleanSetting.DefaultGateway));
                    }
                    catch (FormatException)
                    {
                        // ignored
                    }
                    catch (ArgumentNullException)
                    {
                        // ignored
                    }

                    LantavoTracer.TraceInfo("DefaultGateway set to IP={0}", setting.DefaultGateway);
                    wmiResult = networkInfo.SetGateways(tmp);
                    result = AddWmiResultToSettingResult(wmiResult, result);
                }
            }
            else
            {
                // should use static IP config
                if ((oldSetting.IsIpAddressObtainedAutomatically != setting.IsIpAddressObtainedAutomatically)
                    || (oldSetting.IpAddress != setting.IpAddress) || (oldSetting.SubnetMask != setting.SubnetMask)
                    || (oldSetting.DefaultGateway != setting.DefaultGateway))
                {
                    try
                    {
                        // An unparsable or missing address or mask counts as Failed, and Failed
                        // folds into OtherFailure.
                        wmiResult = networkInfo.SetStaticIp(IPAddress.Parse(setting.IpAddress), IPAddress.Parse(setting.SubnetMask));
                    }
                    catch (FormatException)
                    {
                        wmiResult = LantavoWmiResult.Failed;
                    }
                    catch (ArgumentNullException)
                    {
                        wmiResult = LantavoWmiResult.Failed;
                    }

                    result = AddWmiResultToSettingResult(wmiResult, result);

                    LantavoTracer.TraceInfo("Obtaining IP address manually: IP={0}; SubnetMask={1}; success={2}",
                                        setting.IpAddress,
                                        setting.SubnetMask,
                                        wmiResult);

                    var tmp = new List<IPAddress>();
                    // A blank or unparsable gateway leaves the list empty, which triggers the
                    // fallback below.
                    if (!string.IsNullOrWhiteSpace(setting.DefaultGateway))
                    {
                        try
                        {
                            tmp.Add(IPAddress.Parse(setting.DefaultGateway));
                        }
                        catch (FormatException)
                        {
                            // ignore
                        }
                        catch (ArgumentNullException)
                        {
                            // ignore
                        }
                    }

                    // With no usable gateway, the host's own address is used as the gateway. That
                    // is the previous DHCP address when switching from DHCP, otherwise the new
                    // static address. For example, static address A with no gateway gives the
                    // gateway list [A].
                    if (!tmp.Any())
                    {
                        try
                        {
                            if (oldSetting.IsIpAddressObtainedAutomatically)
                            {
                                tmp.Add(IPAddress.Parse(oldSetting.IpAddress));
                            }
                            else
                            {
                                tmp.Add(IPAddress.Parse(setting.IpAddress));
                            }
                        }
                        catch (FormatException)
                        {
                            // ignored
                        }
                        catch (ArgumentNullException)
                        {
                            // ignored
                        }
                    }

                    var gate = tmp.FirstOrDefault();
                    LantavoTracer.TraceInfo("DefaultGateway set to IP={0} ({1})",
                                        setting.DefaultGateway,
                                        gate == null ? string.Empty : gate.ToString());

                    wmiResult = networkInfo.SetGateways(tmp);
                    result = AddWmiResultToSettingResult(wmiResult, result);
                }
            }

            // DNS Server
            var tmpDnsServer = new List<IPAddress>();
            // An empty list is passed both for automatic DNS and for a blank or unparsable
            // address. SetNameServers always runs, even when DNS did not change.
            if (!setting.IsDnsServerObtainedAutomatically)
            {
                // should use static IP config
                if (!string.IsNullOrWhiteSpace(setting.DnsServerAddress))
                {
                    try
                    {
                        tmpDnsServer.Add(IPAddress.Parse(setting.DnsServerAddress));
                    }
                    catch (FormatException)
                    {
                        // ignored
                    }
                    catch (ArgumentNullException)
                    {
                        // ignored
                    }
                }
            }

            wmiResult = networkInfo.SetNameServers(tmpDnsServer);
            result = AddWmiResultToSettingResult(wmiResult, result);

            // WINS Server
            var tmpWinsServerAddresses = new List<IPAddress>();
            // A blank or unparsable WINS address gives an empty list. SetWinsServers is likewise
            // called on every run.
            if (!string.IsNullOrWhiteSpace(setting.WinsServerAddress))
            {
                try
                {
                    tmpWinsServerAddresses.Add(IPAddress.Parse(setting.WinsServerAddress));
                }
                catch (FormatException)
                {
                    // ignored
                }
                catch (ArgumentNullException)
                {
                    // ignored
                }
            }

            wmiResult = networkInfo.SetWinsServers(tmpWinsServerAddresses);
            result = AddWmiResultToSettingResult(wmiResult, result);

            // IPV6 Address
            if (setting.IsIpV6AddressObtainedAutomatically)
            {
                // IPv6 DHCP is switched on only on a change from static. The IPv6 calls return no
                // WMI result, so they never change the overall result.
                if (oldSetting.IsIpV6AddressObtainedAutomatically != setting.IsIpV6AddressObtainedAutomatically)
                {
                    // need DHCP
                    LantavoNetworkInfo.ActivateIpV6Dhcp();

                    LantavoTracer.TraceInfo("Obtaining IPv6 address automatically.");
                }
            }
            else
            {
                // should use static IP config
                if ((oldSetting.IsIpV6AddressObtainedAutomatically != setting.IsIpV6AddressObtainedAutomatically)
                    || (oldSetting.IpV6Address != setting.IpV6Address)
                    || (oldSetting.IpV6SubnetPrefixLength != setting.IpV6SubnetPrefixLength))
                {
                    // The IPv6 values are parsed without a catch. An invalid address or gateway
                    // throws out of this method, and the IPv4, DNS and WINS changes made above
                    // stay in place. An empty gateway sets no gateway.
                    LantavoNetworkInfo.SetStaticIpV6(IPAddress.Parse(setting.IpV6Address), 
                                                 setting.IpV6SubnetPrefixLength,
                                                 string.IsNullOrWhiteSpace(setting.IpV6DefaultGateway) ? null : IPAddress.Parse(setting.IpV6DefaultGateway));

                    LantavoTracer.TraceInfo("Obtaining IPv6 address manually: IP={0}; SubnetMaskPrefixLength={1}, Gateway={2}",
                                        setting.IpV6Address,
                                        setting.IpV6SubnetPrefixLength,
                                        setting.IpV6DefaultGateway);
                }
            }

            var tmpIpV6DnsServer = new List<IPAddress>();
            // Up to two IPv6 DNS servers, primary first, are parsed here without a catch. The list
            // is empty for automatic DNS, and it is always applied.
            if (!setting.IsIpV6DnsServerObtainedAutomatically)
            {
                // should use static IP config
                if (!string.IsNullOrWhiteSpace(setting.IpV6DnsServerAddress))
                {
                    tmpIpV6DnsServer.Add(IPAddress.Parse(setting.IpV6DnsServerAddress));
                }

                if (!string.IsNullOrWhiteSpace(setting.IpV6AlternateDnsServerAddress))
                {
                    tmpIpV6DnsServer.Add(IPAddress.Parse(setting.IpV6AlternateDnsServerAddress));
                }
            }

            LantavoNetworkInfo.SetIpV6NameServers(tmpIpV6DnsServer);

            // Host Name
            if (networkInfo.HostName != setting.HostName)
            {
                wmiResult = LantavoNetworkInfo.SetHostName(setting.HostName);
                LantavoTracer.TraceInfo("Set host name to {0} returned {1}", setting.HostName, wmiResult);
                result = AddWmiResultToSettingResult(wmiResult, result);
            }

            // Re-reads the adapter so the cached NetworkSetting shows what was actually applied,
            // not what was requested.
            RefreshNetworkSetting();
            return result;
        }

        /// <summary>
        /// Refreshes the network setting from WMI.
        /// </summary>
        /// <returns>Has the network setting been refreshed with new values.</returns>
        public bool RefreshNetworkSetting()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            // The fresh values are merged into the existing cached instance so that objects
            // already handed out see them. The instance is created first if NetworkSetting was
            // never read.
            LantavoNetworkSetting networkSetting = ReadNetworkSetting();
            if (_networkSetting == null)
            {
                _networkSetting = new LantavoNetworkSetting();
            }

            return _networkSetting.Merge(networkSetting);
        }

        /// <summary>
        /// Reboots this instance of the server.
        /// </summary>
        [LantavoTraceEntryExit]
        public void DoReboot()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            // Reboots the machine, not just the service; nothing is saved here beforehand.
            LantavoNetworkInfo.Reboot();
        }

        /// <summary>
        /// Tells whether the machine is part of a domain: a machine outside a domain is its own domain, so its
        /// domain name is the machine name.
        /// </summary>
        public (bool? isPartOfDomain, string domainName) GetDomainInformation()
        {
            // Outside a domain, Windows reports the machine name as the user's domain. For
            // example, UserDomainName "PC1" with MachineName "pc1" gives (false, null), while
            // "CORP" gives (true, "CORP"). isPartOfDomain is never null here.
            var domainName = Environment.UserDomainName;
            var isPartOfDomain = !string.IsNullOrEmpty(domainName) && !string.Equals(domainName, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
            return (isPartOfDomain, isPartOfDomain ? domainName : null);
        }

        /// <summary>
        /// Creates a server setting holding the static values from the app settings.
        /// </summary>
        /// <param name="isOfflineServer">Whether the server is an offline server.</param>
        /// <returns>The server setting with the static values.</returns>
        public static LantavoServerSetting GetStaticValuesFromAppSettings(bool isOfflineServer)
        {
            // Static so that callers without an instance can read the app.config-derived paths.
            // Dynamic values and the settings files are not read.
            var setting = new LantavoServerSetting();
            ReadStaticValuesFromAppSettings(setting, GetServerDataDirectory(isOfflineServer));
            return setting;
        }

        /// <summary>
        /// Failed and UnknownFailure always give OtherFailure. An invalid address gives
        /// InvalidNetworkAddress unless OtherFailure is already set. Any other WMI result leaves
        /// the value unchanged. For example, an invalid mask followed by a failed gateway gives
        /// OtherFailure, and the same two steps in reverse order also give OtherFailure.
        /// </summary>
        private static LantavoSystemSettingResult AddWmiResultToSettingResult(LantavoWmiResult wmiResult, LantavoSystemSettingResult result)
        {
            switch (wmiResult)
            {
                case LantavoWmiResult.Failed:
                case LantavoWmiResult.UnknownFailure:
                    result = LantavoSystemSettingResult.OtherFailure;
                    break;
                case LantavoWmiResult.SpecifiedIpOrSubnetMaskIsNotValid:
                    if (result != LantavoSystemSettingResult.OtherFailure)
                    {
                        result = LantavoSystemSettingResult.InvalidNetworkAddress;
                    }

                    break;
            }

            return result;
        }

        /// <summary>
        /// Sets the current culture.
        /// </summary>
        /// <param name="setting">The setting.</param>
        private void SetCurrentCulture(LantavoTouchClientSetting setting)
        {
            // The language is looked up among the available cultures. A language that is not
            // found, or null, falls back to the invariant culture after an error is traced.
            LantavoCultureWrapper culture = LantavoLocalization.GetAvailableCulture(setting.DefaultLanguage, false);
            if (culture != null)
            {
                CurrentCulture = culture.Culture;
            }
            else
            {
                LantavoTracer.TraceError("Culture '{0}' not found.", setting.DefaultLanguage ?? "null");
                CurrentCulture = CultureInfo.InvariantCulture;
            }
        }

        /// <summary>
        /// Returns a full directory path and is never empty. A missing, blank or invalid configured
        /// value gives the default inner folder under the special folder. A relative value is
        /// placed under the special folder, and a rooted value is used unchanged. For example,
        /// "Data\Print" gives &lt;CommonApplicationData&gt;\Data\Print.
        /// </summary>
        private static string GetServerDataDirectory(bool isOfflineServer)
        {
            AppSettingsReader reader = new AppSettingsReader();
            string defaultInnerFolder;
            string commonapplicationData;
            if (isOfflineServer)
            {
                defaultInnerFolder = _defaultOfflineDataDirectory;
                // SpecialFolderOption.Create makes GetFolderPath create the special folder if it
                // does not exist yet.
                commonapplicationData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
            }
            else
            {
                defaultInnerFolder = _defaultServerDataDirectory;
                commonapplicationData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.Create);
            }

            var userValue = LantavoNewTools.ReadNonEnumValue(reader, "ServerDataDirectory", defaultInnerFolder);
            if (string.IsNullOrWhiteSpace(userValue) || userValue.Intersect(Path.GetInvalidPathChars()).Any())
            {
                userValue = Path.Combine(commonapplicationData, defaultInnerFolder);
            }
            else if (!Path.IsPathRooted(userValue))
            {
                userValue = Path.Combine(commonapplicationData, userValue);
            }

            return userValue;
        }

        private string GetServerLegacySettingFilePath()
        {
            var userValue = LantavoNewTools.ReadNonEnumValue(new AppSettingsReader(), "ServerSettingFile", string.Empty);
            // Path separators are invalid file name characters, so the configured value cannot
            // point into a subfolder. Any such value falls back to the default name, and the file
            // always lands directly in ServerDataDirectory.
            if (string.IsNullOrEmpty(userValue) || userValue.Any(x => Path.GetInvalidFileNameChars().Contains(x)))
            {
                userValue = _defaultServerLegacySettingFile;
            }

            return Path.Combine(ServerDataDirectory, userValue);
        }

        private string GetSystemSettingFilePath()
        {
            // Same rule as for the legacy file: a plain file name only, otherwise the default
            // system setting file name is used.
            var userValue = LantavoNewTools.ReadNonEnumValue(new AppSettingsReader(), "SystemSettingFile", string.Empty);
            if (string.IsNullOrEmpty(userValue) || userValue.Any(x => Path.GetInvalidFileNameChars().Contains(x)))
            {
                userValue = _defaultSystemSettingFile;
            }

            return Path.Combine(ServerDataDirectory, userValue);
        }

        private string GetServerSettingFilePath()
        {
            // Same rule again for the dynamic server setting file, read from the "SettingFile" app
            // setting.
            var userValue = LantavoNewTools.ReadNonEnumValue(new AppSettingsReader(), "SettingFile", string.Empty);
            if (string.IsNullOrEmpty(userValue) || userValue.Any(x => Path.GetInvalidFileNameChars().Contains(x)))
            {
                userValue = _defaultServerSettingFile;
            }

            return Path.Combine(ServerDataDirectory, userValue);
        }

        /// <summary>
        /// Reads the network setting.
        /// </summary>
        /// <returns>The read network setting.</returns>
        [LantavoTraceEntryExit]
        private static LantavoNetworkSetting ReadNetworkSetting()
        {
            // Builds a fresh snapshot each time from a new LantavoNetworkInfo.
            return NetworkSettingFromNetworkInfo(new LantavoNetworkInfo());
        }

        private static LantavoNetworkSetting NetworkSettingFromNetworkInfo(LantavoNetworkInfo networkInfo)
        {
            LantavoNetworkSetting newSetting = new LantavoNetworkSetting();
            newSetting.IsIpAddressObtainedAutomatically = networkInfo.DhcpEnabled;
            newSetting.IsDnsServerObtainedAutomatically = networkInfo.DnsObtainedAutomatically;
            newSetting.MacAddress = networkInfo.MacAddress;
                
            // Only the first IPv4 address and mask are kept; the UI model holds one address per
            // family.
            var ipAddress = networkInfo.IpAddresses.FirstOrDefault(x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
            newSetting.IpAddress = ipAddress != null ? ipAddress.ToString() : string.Empty;

            var subnetMask = networkInfo.SubnetMasks.FirstOrDefault(x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
            newSetting.SubnetMask = subnetMask != null ? subnetMask.ToString() : string.Empty;

            var gateway = networkInfo.Gateways.LastOrDefault(x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
            newSetting.DefaultGateway = gateway != null ? gateway.ToString() : string.Empty;
            if (newSetting.DefaultGateway == "0.0.0.0")
            {
                newSetting.DefaultGateway = string.Empty;
            }

            var nameServer = networkInfo.NameServers.FirstOrDefault(x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
            newSetting.DnsServerAddress = nameServer != null ? nameServer.ToString() : string.Empty;

            var winsServer = networkInfo.WinsServers.FirstOrDefault(x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
            newSetting.WinsServerAddress = winsServer != null ? winsServer.ToString() : string.Empty;

            // Trimmed here. SetNetworkSetting compares the requested name with the untrimmed live
            // value.
            newSetting.HostName = networkInfo.HostName.Trim();

            var ipV6Address = networkInfo.IpAddresses.FirstOrDefault(x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6);
            newSetting.IpV6Address = ipV6Address != null ? ipV6Address.ToString() : string.Empty;

            var ipV6Gateway = networkInfo.Gateways.FirstOrDefault(x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6);
            newSetting.IpV6DefaultGateway = ipV6Gateway != null ? ipV6Gateway.ToString() : string.Empty;

            // The first IPv6 name server becomes the primary DNS and the second the alternate; a
            // missing entry gives an empty string.
            var ipV6NameServers = networkInfo.NameServers.Where(x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6);
            var ipV6NameServer = ipV6NameServers.FirstOrDefault();
            newSetting.IpV6DnsServerAddress = ipV6NameServer != null ? ipV6NameServer.ToString() : string.Empty;
            ipV6NameServer = ipV6NameServers.ElementAtOrDefault(1);
            newSetting.IpV6AlternateDnsServerAddress = ipV6NameServer != null ? ipV6NameServer.ToString() : string.Empty;

            newSetting.IpV6SubnetPrefixLength = networkInfo.IpV6SubnetPrefixLength;
            newSetting.IsIpV6AddressObtainedAutomatically = networkInfo.IpV6DhcpEnabled;
            newSetting.IsIpV6DnsServerObtainedAutomatically = networkInfo.IpV6DnsObtainedAutomatically;
            return newSetting;
        }

        /// <summary>
        /// Loads the old setting file.
        /// </summary>
        /// <param name="setting"> The setting.</param>
        /// <returns>True if the file was found and read.</returns>
        [LantavoTraceEntryExit]
        private bool LoadOldSettingFile(LantavoServerSetting setting)
        {
            // Returns true only if the legacy file existed. In that case it has been migrated,
            // deleted and saved in the new two-file format, and Load then skips the new files.
            bool result = false;
            //for compatibility with old print manager
            string oldSettingFilaPath = GetServerLegacySettingFilePath();
            if (File.Exists(oldSettingFilaPath))
            {
                LantavoTracer.TraceInfo("Trying to read legacy setting file {0}", oldSettingFilaPath);
                XDocument document = XDocument.Load(oldSettingFilaPath);
                XElement xel = document.FirstNode as XElement;
                // Only the child elements KeyCode, IsJobManagerPaused and SystemSetting are used;
                // every other node is ignored. A KeyCode element always overwrites, while an
                // unparsable IsJobManagerPaused keeps the app.config value.
                foreach (XNode setting1 in xel.Nodes())
                {
                    if (setting1.NodeType == XmlNodeType.Element)
                    {
                        XElement xe = setting1 as XElement;
                        if (xe.Name.LocalName == "KeyCode")
                        {
                            setting.ServerSettingDynamic.KeyCode = xe.Value;
                        }
                        else if (xe.Name.LocalName == "IsJobManagerPaused")
                        {
                            bool ajmp = false;
                            if (bool.TryParse(xe.Value, out ajmp))
                            {
                                setting.ServerSettingDynamic.IsJobManagerPaused = ajmp;
                            }
                        }
                        else if (xe.Name.LocalName == "SystemSetting")
                        {
                            // The legacy element is renamed to the data contract name and
                            // namespace of LantavoSystemSetting. Without the rename,
                            // DataContractSerializer rejects the element.
                            xe.Name = "{http://schemas.datacontract.org/2004/07/De.DorraRo.Model}LantavoSystemSetting";
                            // The declaration says utf-16 because the next step encodes the string
                            // with Encoding.Unicode, and the two must agree for the serializer to
                            // read the bytes.
                            var setPath = "<?xml version=\"1.0\" encoding=\"utf-16\" ?>" + xe.ToString();

                            Stream s = null;
                            try
                            {
                                s = new MemoryStream(System.Text.Encoding.Unicode.GetBytes(setPath));
                                LantavoSystemSetting systemSetting = (LantavoSystemSetting)new DataContractSerializer(typeof(LantavoSystemSetting)).ReadObject(s);
                                if (systemSetting != null)
                                {
                                    setting.SystemSetting.Merge(systemSetting);
                                }

                                LantavoTracer.TraceInfo("Successfully read and merged legacy settings.");
                            }
                            catch (SerializationException ex)
                            {
                                // A legacy system setting that cannot be parsed is only traced.
                                // The file is still deleted below, so those values are lost and
                                // the app.config defaults remain.
                                LantavoTracer.TraceError("Failed to parse old setting file {1}, error {0}", ex.Message, oldSettingFilaPath);
                            }
                            finally
                            {
                                if (s != null)
                                {
                                    s.Dispose();
                                }
                            }                            
                        }
                    }
                }

                // The legacy file is deleted before the new files are written. Save traces its own
                // serialization errors instead of throwing, so the migration always reports
                // success.
                File.Delete(oldSettingFilaPath);
                Save(setting);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Saves the specified setting.
        /// </summary>
        /// <param name="setting"> The setting.</param>
        [LantavoTraceEntryExit]
        private void Save(LantavoServerSetting setting)
        {
            // Writes the dynamic part first and the system part second. Each write traces
            // ArgumentException and SerializationException on its own, so one failing file does
            // not stop the other; other exceptions propagate.
            string settingsFile = GetServerSettingFilePath();
            try
            {
                LantavoTracer.TraceInfo("Using server setting path \"{0}\".", settingsFile);
                LantavoNewTools.ToFile(settingsFile, setting.ServerSettingDynamic);
            }
            catch (ArgumentException aex)
            {
                LantavoTracer.TraceException(aex);
            }
            catch (SerializationException se)
            {
                LantavoTracer.TraceException(se);
            }

            settingsFile = GetSystemSettingFilePath();
            try
            {
                LantavoTracer.TraceInfo("Using system setting path \"{0}\".", settingsFile);
                LantavoNewTools.ToFile(settingsFile, setting.SystemSetting);
            }
            catch (ArgumentException aex)
            {
                LantavoTracer.TraceException(aex);
            }
            catch (SerializationException se)
            {
                LantavoTracer.TraceException(se);
            }

            LantavoTracer.TraceInfo("Successfully saved settings");
        }

        /// <summary>
        /// Loads this instance.
        /// </summary>
        /// <returns> The lantavo server setting.</returns>
        [LantavoTraceEntryExit]
        private LantavoServerSetting Load()
        {
            LantavoTracer.TraceInfo("Creating server setting.");
            // Precedence from low to high: the constructor defaults, then the app.config static
            // and dynamic values, then the legacy file or the two settings files.
            var setting = new LantavoServerSetting();

            ReadStaticValuesFromAppSettings(setting, ServerDataDirectory);
            ReadDynamicValuesFromAppSettings(setting);

            bool resetSettings = LantavoNewTools.ReadNonEnumValue(new AppSettingsReader(), "ResetSettings", false);
            // With ResetSettings true, no file is read and the app.config values stay in effect.
            // The old files are not deleted here; the next Save overwrites them.
            if (resetSettings)
            {
                LantavoTracer.TraceInfo("Resetting settings to defaults in app.config");
            }
            else if (!LoadOldSettingFile(setting))
            {
                LantavoSystemSetting fromFile = LoadSettingFile<LantavoSystemSetting>(GetSystemSettingFilePath());
                if (fromFile != null)
                {
                    setting.SystemSetting.Merge(fromFile);
                    LantavoTracer.TraceInfo("System setting successfully read and merged.");
                }

                var serverSetting = LoadSettingFile<LantavoServerSettingDynamic>(GetServerSettingFilePath());
                if (serverSetting != null)
                {
                    setting.ServerSettingDynamic.Merge(serverSetting);
                    LantavoTracer.TraceInfo("Server setting successfully read and merged.");
                }

                // Only on this path is a loaded NoColorant monochrome colorant replaced by Black.
                // The reset path and the legacy path do not apply this correction.
                if (setting.SystemSetting.HostPrinterSetting.MonochromeColorant == LantavoColorantColor.NoColorant)
                {
                    setting.SystemSetting.HostPrinterSetting.MonochromeColorant = LantavoColorantColor.Black;
                }
            }
            
            return setting;
        }

        /// <summary>
        /// Returns default(T), which is null for these setting classes, when the file is missing or
        /// unreadable. A file that fails with ArgumentException or CryptographicException is
        /// deleted, so the next Save writes a fresh one. FileNotFoundException is only traced.
        /// </summary>
        [LantavoTraceEntryExit]
        private static T LoadSettingFile<T>(string settingFile)
        {
            T setting = default(T);
            if (File.Exists(settingFile))
            {
                try
                {
                    LantavoTracer.TraceInfo("Using settings path {0}.", settingFile);
                    setting = LantavoNewTools.FromFile<T>(settingFile);
                }
                catch (FileNotFoundException fnfe)
                {
                    LantavoTracer.TraceException(fnfe, "The file {0} was not found.", settingFile);
                }
                catch (ArgumentException aex)
                {
                    LantavoTracer.TraceException(aex);
                    LantavoTracer.TraceWarning("Because the file {0} could not be loaded successfully, it will be deleted.", settingFile);
                    File.Delete(settingFile);
                }
                catch (System.Security.Cryptography.CryptographicException cex)
                {
                    LantavoTracer.TraceException(cex);
                    LantavoTracer.TraceWarning("Because the file {0} could not be loaded successfully, it will be deleted.", settingFile);
                    File.Delete(settingFile);
                }
            }

            return setting;
        }

        [LantavoTraceEntryExit]
        private static void ReadStaticValuesFromAppSettings(LantavoServerSetting setting, string serverDataDirectory)
        {
            AppSettingsReader reader = new AppSettingsReader();
            // These two values are static members of LantavoNewTools and so apply to the whole
            // process, not only to this setting object.
            LantavoNewTools.SecureFileShreddingTool = LantavoNewTools.ReadNonEnumValue(reader, "SecureFileShreddingTool", LantavoNewTools.SecureFileShreddingTool);
            LantavoNewTools.SecureFileShreddingToolArguments = LantavoNewTools.ReadNonEnumValue(reader, "SecureFileShreddingToolArguments", LantavoNewTools.SecureFileShreddingToolArguments);
            // Each read passes the current value as the fallback, so a key missing from app.config
            // keeps the constructor default.
            setting.DataSource = LantavoNewTools.ReadNonEnumValue(reader, "DataSource", setting.DataSource);
            setting.JobDatabaseName = LantavoNewTools.ReadNonEnumValue(reader, "DatabaseName", setting.JobDatabaseName);
            setting.AccountingDatabaseName = LantavoNewTools.ReadNonEnumValue(reader, "AccountingDatabaseName", setting.AccountingDatabaseName);
            setting.FilePoolDirectory = LantavoNewTools.ReadNonEnumValue(reader, "FilePoolDirectory", setting.FilePoolDirectory);
            // Directory settings are then passed with the server data directory to GetRootedPath.
            // This is why ServerDataDirectory is resolved before any of them.
            setting.FilePoolDirectory = LantavoNewTools.GetRootedPath(setting.FilePoolDirectory, serverDataDirectory);

            setting.PreviewDirectory = LantavoNewTools.ReadNonEnumValue(reader, "PreviewDirectory", setting.PreviewDirectory);
            setting.PreviewDirectory = LantavoNewTools.GetRootedPath(setting.PreviewDirectory, serverDataDirectory);

            setting.JobTicketDebugDirectory = LantavoNewTools.ReadNonEnumValue(reader, "JobTicketDebugDirectory", setting.JobTicketDebugDirectory);
            setting.JobTicketDebugDirectory = LantavoNewTools.GetRootedPath(setting.JobTicketDebugDirectory, serverDataDirectory);

            setting.JobTicketImportDirectory = LantavoNewTools.ReadNonEnumValue(reader, "JobTicketImportDirectory", setting.JobTicketImportDirectory);
            setting.JobTicketImportDirectory = LantavoNewTools.GetRootedPath(setting.JobTicketImportDirectory, serverDataDirectory);

            setting.GraphicsEngineDataPath = LantavoNewTools.ReadNonEnumValue(reader, "GraphicsEngineDataPath", setting.GraphicsEngineDataPath);
            setting.GraphicsEngineDataPath = LantavoNewTools.GetRootedPath(setting.GraphicsEngineDataPath, serverDataDirectory);

            setting.GffVerboseMode = LantavoNewTools.ReadNonEnumValue(reader, "GffVerboseMode", setting.GffVerboseMode);
            setting.GffKillIdleGraphicsEngines = LantavoNewTools.ReadNonEnumValue(reader, "GffKillIdleGraphicsEngines", setting.GffKillIdleGraphicsEngines);
            setting.PdfFontName = LantavoNewTools.ReadNonEnumValue(reader, "PdfFontName", setting.PdfFontName);
            setting.JobDataDirectory = LantavoNewTools.ReadNonEnumValue(reader, "JobDataDirectory", setting.JobDataDirectory);
            setting.JobDataDirectory = LantavoNewTools.GetRootedPath(setting.JobDataDirectory, serverDataDirectory);

            setting.PrinterDirectory = LantavoNewTools.ReadNonEnumValue(reader, "PrinterDirectory", setting.PrinterDirectory);
            setting.PrinterDirectory = LantavoNewTools.GetRootedPath(setting.PrinterDirectory, serverDataDirectory);

            setting.StaticPrinterDirectory = LantavoNewTools.ReadNonEnumValue(reader, "StaticPrinterDirectory", setting.StaticPrinterDirectory);
            setting.StaticPrinterDirectory = LantavoNewTools.GetRootedPath(setting.StaticPrinterDirectory, serverDataDirectory);

            setting.ScannerDirectory = LantavoNewTools.ReadNonEnumValue(reader, "ScannerDirectory", setting.ScannerDirectory);
            setting.ScannerDirectory = LantavoNewTools.GetRootedPath(setting.ScannerDirectory, serverDataDirectory);

            setting.StaticScannerDirectory = LantavoNewTools.ReadNonEnumValue(reader, "StaticScannerDirectory", setting.StaticScannerDirectory);
            setting.StaticScannerDirectory = LantavoNewTools.GetRootedPath(setting.StaticScannerDirectory, serverDataDirectory);

            setting.UpdateRepository = LantavoNewTools.ReadNonEnumValue(reader, "UpdateRepository", setting.UpdateRepository);
            setting.UpdateRepository = LantavoNewTools.GetRootedPath(setting.UpdateRepository, serverDataDirectory);

            setting.PluginDirectory = LantavoNewTools.ReadNonEnumValue(reader, "PluginDirectory", setting.PluginDirectory);
            setting.PluginDirectory = LantavoNewTools.GetRootedPath(setting.PluginDirectory, serverDataDirectory);

            setting.DatabaseDirectory = LantavoNewTools.ReadNonEnumValue(reader, "DatabaseDirectory", setting.DatabaseDirectory);
            setting.DatabaseDirectory = LantavoNewTools.GetRootedPath(setting.DatabaseDirectory, serverDataDirectory);

            setting.ResourceDirectory = LantavoNewTools.ReadNonEnumValue(reader, "ResourceDirectory", setting.ResourceDirectory);
            setting.ResourceDirectory = LantavoNewTools.GetRootedPath(setting.ResourceDirectory, serverDataDirectory);

            setting.GraphicsEngineDebugPath = LantavoNewTools.ReadNonEnumValue(reader, "GraphicsEngineDebugPath", setting.GraphicsEngineDebugPath);
            setting.GraphicsEngineDebugPath = LantavoNewTools.GetRootedPath(setting.GraphicsEngineDebugPath, serverDataDirectory);

            setting.AccountingLogDirectory = LantavoNewTools.ReadNonEnumValue(reader, "AccountingLogDirectory", setting.AccountingLogDirectory);
            setting.AccountingLogDirectory = LantavoNewTools.GetRootedPath(setting.AccountingLogDirectory, serverDataDirectory);
            setting.SystemSettingStatic.PinFormat = LantavoNewTools.ReadNonEnumValue(reader, "PinFormat", setting.SystemSettingStatic.PinFormat);
            setting.LocalFileTransmissionMode = LantavoNewTools.ReadEnumValue(reader, "LocalFileTransmissionMode", setting.LocalFileTransmissionMode);
            setting.WebserverPort = LantavoNewTools.ReadNonEnumValue(reader, "WebServerPort", setting.WebserverPort);
            setting.JobManagerPollingInterval = LantavoNewTools.ReadNonEnumValue(reader, "JobManagerPollingInterval", setting.JobManagerPollingInterval);
            setting.NumberOfGffThreads = LantavoNewTools.ReadNonEnumValue(reader, "NumberOfGffThreads", setting.NumberOfGffThreads);
            // Zero or a negative value means "auto": one thread per logical processor. For
            // example, 0 on an 8-thread machine gives 8.
            if (setting.NumberOfGffThreads < 1)
            {
                setting.NumberOfGffThreads = Environment.ProcessorCount;
                LantavoTracer.TraceInfo("Auto detected number of Gff threads. Using {0} threads.", setting.NumberOfGffThreads);
            }

            setting.UploadPackageSize = LantavoNewTools.ReadNonEnumValue(reader, "UploadPackageSize", setting.UploadPackageSize);
            // WebContent and the ClickOnce folder and application names read here are what
            // SignTheClickOnceManifest uses to find the manifests.
            setting.WebContent = LantavoNewTools.ReadNonEnumValue(reader, "WebContent", setting.WebContent);
            setting.ClickOncePrintProFolderName = LantavoNewTools.ReadNonEnumValue(reader, "ClickOncePrintProFolderName", setting.ClickOncePrintProFolderName);
            setting.ClickOncePrintProApplicationName = LantavoNewTools.ReadNonEnumValue(reader, "ClickOncePrintProApplicationName", setting.ClickOncePrintProApplicationName);
            setting.ClickOnceTrackFolderName = LantavoNewTools.ReadNonEnumValue(reader, "ClickOnceTrackFolderName", setting.ClickOnceTrackFolderName);
            setting.ClickOnceTrackApplicationName = LantavoNewTools.ReadNonEnumValue(reader, "ClickOnceTrackApplicationName", setting.ClickOnceTrackApplicationName);
            setting.ClickOnceStatusFolderName = LantavoNewTools.ReadNonEnumValue(reader, "ClickOnceStatusFolderName", setting.ClickOnceStatusFolderName);
            setting.ClickOnceStatusApplicationName = LantavoNewTools.ReadNonEnumValue(reader, "ClickOnceStatusApplicationName", setting.ClickOnceStatusApplicationName);
            setting.ClickOnceImageProFolderName = LantavoNewTools.ReadNonEnumValue(reader, "ClickOnceImageProFolderName", setting.ClickOnceImageProFolderName);
            setting.ClickOnceImageProApplicationName = LantavoNewTools.ReadNonEnumValue(reader, "ClickOnceImageProApplicationName", setting.ClickOnceImageProApplicationName);
            setting.AutoDetectionSpecificModuleName = LantavoNewTools.ReadNonEnumValue(reader, "AutoDetectionSpecificModuleName", setting.AutoDetectionSpecificModuleName);
            setting.AutoDetectionSpecificModelName = LantavoNewTools.ReadNonEnumValue(reader, "AutoDetectionSpecificModelName", setting.AutoDetectionSpecificModelName);
            setting.AutoDetectionDelay = LantavoNewTools.ReadNonEnumValue(reader, "AutoDetectionDelay", setting.AutoDetectionDelay);
            setting.AutoDetectionFallback = LantavoNewTools.ReadNonEnumValue(reader, "AutoDetectionFallback", setting.AutoDetectionFallback);
            setting.MailboxDirectory = LantavoNewTools.ReadNonEnumValue(reader, "MailboxDirectory", setting.MailboxDirectory);
            setting.MailboxDirectory = LantavoNewTools.GetRootedPath(setting.MailboxDirectory, serverDataDirectory);
            setting.CertificateThumbprint = LantavoNewTools.ReadNonEnumValue(reader, "CertificateThumbprint", setting.CertificateThumbprint);
            setting.MailboxAuthenticationTimer = LantavoNewTools.ReadNonEnumValue(reader, "MailboxAuthenticationTimer", setting.MailboxAuthenticationTimer);
            setting.MaximumTextRenderSize = LantavoNewTools.ReadNonEnumValue(reader, "MaximumTextRenderSize", setting.MaximumTextRenderSize);
            setting.UseCheckGamutEx = LantavoNewTools.ReadNonEnumValue(reader, "UseCheckGamutEx", setting.UseCheckGamutEx);
            setting.UseGsFontMapFile = LantavoNewTools.ReadNonEnumValue(reader, "UseGsFontMapFile", setting.UseGsFontMapFile);
            setting.SystemSettingStatic.CardReaderName = LantavoNewTools.ReadNonEnumValue(reader, "CardReaderName", setting.SystemSettingStatic.CardReaderName);
            setting.SystemSettingStatic.CardReaderIdentifierMode = LantavoNewTools.ReadNonEnumValue(reader, "CardReaderIdentifierMode", setting.SystemSettingStatic.CardReaderIdentifierMode);
            setting.SystemSettingStatic.SetSecurePrintingModeToRequireUserForUnauthenticatedUser = LantavoNewTools.ReadNonEnumValue(reader, "SetSecurePrintingModeToRequireUserForUnauthenticatedUser", setting.SystemSettingStatic.SetSecurePrintingModeToRequireUserForUnauthenticatedUser);

            LantavoTracer.TraceInfo("Read static values from app.config.");
        }

        [LantavoTraceEntryExit]
        private static void ReadDynamicValuesFromAppSettings(LantavoServerSetting setting)
        {
            AppSettingsReader reader = new AppSettingsReader();

            // These three dynamic values are the ones that ServerSettingDynamic_PropertyChanged
            // expects to change at run time.
            setting.ServerSettingDynamic.KeyCode = LantavoNewTools.ReadNonEnumValue(reader, "KeyCode", setting.ServerSettingDynamic.KeyCode);
            setting.ServerSettingDynamic.IsJobManagerPaused = LantavoNewTools.ReadNonEnumValue(reader, "IsJobManagerPaused", setting.ServerSettingDynamic.IsJobManagerPaused);
            setting.ServerSettingDynamic.CleanPendingQueueAtStartup = LantavoNewTools.ReadNonEnumValue(reader, "CleanPendingQueueAtStartup", setting.ServerSettingDynamic.CleanPendingQueueAtStartup);

            var systemSetting = setting.SystemSetting;
            systemSetting.UseTransportSecurity = LantavoNewTools.ReadNonEnumValue(reader, "UseTransportSecurity", systemSetting.UseTransportSecurity);
            // Each sub-setting of the system setting is filled by its own helper from the same
            // reader.
            ReadFileFormatSettingFromAppSettings(reader, systemSetting.FileFormatSetting);
            ReadWorkflowSettingFromAppSettings(reader, systemSetting.WorkflowSetting);
            ReadHostPrinterSettingFromAppSettings(reader, systemSetting.HostPrinterSetting);
            ReadScannerSettingFromAppSettings(reader, systemSetting.ScannerSetting);
            ReadHistoryQueueSettingsFromAppSettings(reader, systemSetting.HistoryQueueSetting);
            ReadPowerSaveSettingFromAppSettings(reader, systemSetting.PowerSaveSetting);
            systemSetting.DealerInfoSetting.Name = LantavoNewTools.ReadNonEnumValue(reader, "DealerName", systemSetting.DealerInfoSetting.Name);

            LantavoTracer.TraceInfo("Read dynamic values from app.config");
        }

        private static void ReadPowerSaveSettingFromAppSettings(AppSettingsReader reader, LantavoPowerSaveSetting powerSaveSetting)
        {
            powerSaveSetting.PowerSaveTimerTypes = LantavoNewTools.ReadEnumValue(reader, "PowerSaveTimerTypes", powerSaveSetting.PowerSaveTimerTypes);
            powerSaveSetting.PowerSaveColdSleepIdleTimerSuspendStateEnabled = LantavoNewTools.ReadNonEnumValue(reader, "PowerSaveColdSleepIdleTimerSuspendStateEnabled", powerSaveSetting.PowerSaveColdSleepIdleTimerSuspendStateEnabled);

            // The existing dictionary keys decide which app settings are read. The key name is
            // built from the enum name, for example "PowerSaveIdleEvent_IdleTime_" plus the state
            // name. Only the values' properties change, so iterating the keys is not disturbed.
            foreach (LantavoPrinterPowerState state in powerSaveSetting.PowerSaveIdleEvents.Keys)
            {
                var idleEvent = powerSaveSetting.PowerSaveIdleEvents[state];
                idleEvent.IdleTimeString = LantavoNewTools.ReadNonEnumValue(reader, "PowerSaveIdleEvent_IdleTime_" + state.ToString(), idleEvent.IdleTimeString);
            }

            var powerUpDownSetting = powerSaveSetting.PowerSaveUpDownSetting;
            powerUpDownSetting.UseMondayForAllDaysOfWeek = LantavoNewTools.ReadNonEnumValue(reader, "PowerSaveUseMondayForAllDaysOfWeek", powerUpDownSetting.UseMondayForAllDaysOfWeek);
            // Three keys are read per weekday, for example "PowerSaveUpDownEvents_Active_Monday".
            // A day missing from the dictionary has no keys read.
            foreach (DayOfWeek day in powerUpDownSetting.PowerSaveUpDownEvents.Keys)
            {
                var upDownEvent = powerUpDownSetting.PowerSaveUpDownEvents[day];
                upDownEvent.Active = LantavoNewTools.ReadNonEnumValue(reader, "PowerSaveUpDownEvents_Active_" + day.ToString(), upDownEvent.Active);
                upDownEvent.PowerUpString = LantavoNewTools.ReadNonEnumValue(reader, "PowerSaveUpDownEvents_PowerUp_" + day.ToString(), upDownEvent.PowerUpString);
                upDownEvent.PowerDownString = LantavoNewTools.ReadNonEnumValue(reader, "PowerSaveUpDownEvents_PowerDown_" + day.ToString(), upDownEvent.PowerDownString);
            }
        }

        private static void ReadHistoryQueueSettingsFromAppSettings(AppSettingsReader reader, LantavoHistoryQueueSetting historyQueueSetting)
        {
            // The history and stored queue limits are each read under their own app setting key,
            // with the current value as the fallback.
            historyQueueSetting.QueueSize = LantavoNewTools.ReadNonEnumValue(reader, "HistoryQueueSize", historyQueueSetting.QueueSize);
            historyQueueSetting.MaxQueueSize = LantavoNewTools.ReadNonEnumValue(reader, "HistoryMaxQueueSize", historyQueueSetting.MaxQueueSize);
            historyQueueSetting.MaximumNumberOfJobs = LantavoNewTools.ReadNonEnumValue(reader, "HistoryQueueMaximumNumberOfJobs", historyQueueSetting.MaximumNumberOfJobs);
            historyQueueSetting.PurgeByJobCountEnabled = LantavoNewTools.ReadNonEnumValue(reader, "HistoryPurgeByJobCountEnabled", historyQueueSetting.PurgeByJobCountEnabled);
            historyQueueSetting.SecureFileShredding = LantavoNewTools.ReadNonEnumValue(reader, "SecureFileShredding", historyQueueSetting.SecureFileShredding);
            historyQueueSetting.StoredQueueSize =LantavoNewTools.ReadNonEnumValue(reader, "StoredQueueSize", historyQueueSetting.StoredQueueSize);
            historyQueueSetting.MaximumNumberOfStoredJobs = LantavoNewTools.ReadNonEnumValue(reader, "StoredQueueMaximumNumberOfJobs", historyQueueSetting.MaximumNumberOfStoredJobs);
            historyQueueSetting.StoredJobsQuotaByCountEnabled = LantavoNewTools.ReadNonEnumValue(reader, "StoredJobsQuotaByCountEnabled", historyQueueSetting.StoredJobsQuotaByCountEnabled);
            historyQueueSetting.SecureFileShredding = LantavoNewTools.ReadNonEnumValue(reader, "SecureFileShredding", historyQueueSetting.SecureFileShredding);
        }

        private static void ReadScannerSettingFromAppSettings(AppSettingsReader reader, LantavoSystemScannerSetting scannerSetting)
        {
            scannerSetting.StartButtonEnabled = LantavoNewTools.ReadNonEnumValue(reader, "StartButtonEnabled", scannerSetting.StartButtonEnabled);
            // ScanSpeed goes through ReadEnumValue because it is an enum; the other two values are
            // plain values.
            scannerSetting.ScanSpeed = LantavoNewTools.ReadEnumValue(reader, "ScanSpeed", scannerSetting.ScanSpeed);
            scannerSetting.CurrentScannerId = LantavoNewTools.ReadNonEnumValue(reader, "CurrentScannerId", scannerSetting.CurrentScannerId);
        }

        private static void ReadHostPrinterSettingFromAppSettings(AppSettingsReader reader, LantavoHostPrinterSetting hostPrinterSetting)
        {
            hostPrinterSetting.MasterLeadCopy = LantavoNewTools.ReadNonEnumValue(reader, "MasterLeadCopy", hostPrinterSetting.MasterLeadCopy);
            hostPrinterSetting.MasterTrailCopy = LantavoNewTools.ReadNonEnumValue(reader, "MasterTrailCopy", hostPrinterSetting.MasterTrailCopy);
            hostPrinterSetting.MasterLeadPrint = LantavoNewTools.ReadNonEnumValue(reader, "MasterLeadPrint", hostPrinterSetting.MasterLeadPrint);
            hostPrinterSetting.MasterTrailPrint = LantavoNewTools.ReadNonEnumValue(reader, "MasterTrailPrint", hostPrinterSetting.MasterTrailPrint);
            hostPrinterSetting.MaximumImageLength = LantavoNewTools.ReadNonEnumValue(reader, "MaximumImageLength", hostPrinterSetting.MaximumImageLength);
            // The behavior and mode values are enums and therefore use ReadEnumValue, while the
            // copy counts and maximum length use ReadNonEnumValue.
            hostPrinterSetting.MaximumImageLengthBehavior = LantavoNewTools.ReadEnumValue(reader, "MaximumImageLengthBehavior", hostPrinterSetting.MaximumImageLengthBehavior);
            hostPrinterSetting.QueueingMode = LantavoNewTools.ReadEnumValue(reader, "HostPrinterQueueingMode", hostPrinterSetting.QueueingMode);
            hostPrinterSetting.MediaSizeMode = LantavoNewTools.ReadEnumValue(reader, "HostPrinterMediaSizeMode", hostPrinterSetting.MediaSizeMode);
        }

        private static void ReadWorkflowSettingFromAppSettings(AppSettingsReader reader, LantavoWorkflowSetting workflowSetting)
        {
            // The app setting holds seconds, possibly fractional. For example, "2.5" gives a delay
            // of 2.5 seconds, and a missing key keeps the current delay.
            workflowSetting.DelayBetweenSets = TimeSpan.FromSeconds(LantavoNewTools.ReadNonEnumValue(reader, "DelayBetweenSets", workflowSetting.DelayBetweenSets.TotalSeconds));
            workflowSetting.PrintJobSeparatorFields = LantavoNewTools.ReadEnumValue(reader, "PrintJobSeparatorFields", workflowSetting.PrintJobSeparatorFields);
            workflowSetting.PrintSetSeparatorFields = LantavoNewTools.ReadEnumValue(reader, "PrintSetSeparatorFields", workflowSetting.PrintSetSeparatorFields);
            workflowSetting.RollWidthTolerance = LantavoNewTools.ReadNonEnumValue(reader, "RollWidthTolerance", workflowSetting.RollWidthTolerance);
            workflowSetting.SeparatorSheetHeight = LantavoNewTools.ReadNonEnumValue(reader, "SeparatorSheetHeight", workflowSetting.SeparatorSheetHeight);
            workflowSetting.SeparatorSheetHeightMode = LantavoNewTools.ReadEnumValue(reader, "SeparatorSheetHeightMode", workflowSetting.SeparatorSheetHeightMode);
        }

        private static void ReadFileFormatSettingFromAppSettings(AppSettingsReader reader, LantavoFileFormatSetting fileFormatSetting)
        {
            // A null fallback tells a missing key apart from an empty one. Only a present key
            // replaces the list, split at commas and semicolons, so "tmp;bak,log" gives three
            // entries before normalization.
            var excludedFileExtensions = LantavoNewTools.ReadNonEnumValue(reader, "ExcludedFileExtensions", (string)null);
            if (excludedFileExtensions != null)
            {
                var split = excludedFileExtensions.Split(new[] { ',', ';' });
                var strings = LantavoFileFormatSetting.NormalizeStrings(split);
                fileFormatSetting.ExcludedFileExtensions.ReplaceCollection(strings, true);
            }

            // The remaining file format values are read one by one, each keeping its current value
            // when the key is missing.
            fileFormatSetting.HpglMinimumLineWidth = LantavoNewTools.ReadNonEnumValue(reader, "HpglMinimumLineWidth", fileFormatSetting.HpglMinimumLineWidth);
            fileFormatSetting.HpglMinimumGrayscale = LantavoNewTools.ReadNonEnumValue(reader, "HpglMinimumGrayscale", fileFormatSetting.HpglMinimumGrayscale);
            fileFormatSetting.HpglMinimumDitheredLineWidth = LantavoNewTools.ReadNonEnumValue(reader, "HpglMinimumDitheredLineWidth", fileFormatSetting.HpglMinimumDitheredLineWidth);
            fileFormatSetting.DwfMinimumLineWeight = LantavoNewTools.ReadNonEnumValue(reader, "DwfMinimumLineWeight", fileFormatSetting.DwfMinimumLineWeight);
            fileFormatSetting.PostscriptMinimumFeatureSize = LantavoNewTools.ReadNonEnumValue(reader, "PostscriptMinimumFeatureSize", fileFormatSetting.PostscriptMinimumFeatureSize);
            fileFormatSetting.PostscriptMinimumLineWidth = LantavoNewTools.ReadNonEnumValue(reader, "PostscriptMinimumLineWidth", fileFormatSetting.PostscriptMinimumLineWidth);
            fileFormatSetting.PostscriptMonochromeDitherMode = LantavoNewTools.ReadEnumValue(reader, "PostscriptMonochromeDitherMode", fileFormatSetting.PostscriptMonochromeDitherMode);
            fileFormatSetting.CalcompStepsPerInch = LantavoNewTools.ReadNonEnumValue(reader, "CalcompStepsPerInch", fileFormatSetting.CalcompStepsPerInch);
            fileFormatSetting.DetectColor = LantavoNewTools.ReadNonEnumValue(reader, "DetectColor", fileFormatSetting.DetectColor);
        }

        private static LantavoPixelSize DefaultPixelSize(LantavoStandardPreviewSize standardPreviewSize)
        {
            // Fixed 4:3 preview sizes: Small 128x96, Medium 400x300, Large 1024x768.
            switch (standardPreviewSize)
            {
                case LantavoStandardPreviewSize.Small:
                    return new LantavoPixelSize(128, 96);
                case LantavoStandardPreviewSize.Medium:
                    return new LantavoPixelSize(400, 300);
                case LantavoStandardPreviewSize.Large:
                    return new LantavoPixelSize(1024, 768);
            }

            return null;
        }

        #endregion Methods

        #region Delegate event handling

        private void ServerSettingDynamic_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                var propName = e.PropertyName;
                // All three expected properties lead to a save. Any other property is also saved,
                // but first traced as a warning.
                if (propName == nameof(LantavoServerSettingDynamic.KeyCode)
                    || propName == nameof(LantavoServerSettingDynamic.IsJobManagerPaused)
                    || propName == nameof(LantavoServerSettingDynamic.CleanPendingQueueAtStartup))
                {
                    Save(_serverSetting);
                }
                else
                {
                    LantavoTracer.TraceWarning("Saving server setting for unexpected changed property {0}.", e.PropertyName);
                    Save(_serverSetting);
                }
            }
            catch (Exception ex)
            {
                // The handler runs inside the setter of whoever changed the property. Catching
                // here keeps a failed save from breaking that assignment.
                LantavoTracer.TraceException(ex);
            }
        }

        private void TouchClientSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only DefaultLanguage matters here; other touch client properties are ignored.
                if (e.PropertyName == nameof(LantavoTouchClientSetting.DefaultLanguage))
                {
                    LantavoTouchClientSetting setting = sender as LantavoTouchClientSetting;
                    if (setting != null)
                    {
                        SetCurrentCulture(setting);
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion Delegate event handling

        #region IDisposable; see http://msdn.microsoft.com/en-us/library/b1yfkh5e.aspx
        /// <summary>
        /// Set by Dispose and checked at the start of each public operation.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; 
        ///                         <c>false</c> to release only unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing after the first one.
            if (!_disposed)
            {
                if (disposing)
                {
                    try
                    {
                        if (_serverSetting != null)
                        {
                            // Detaches the save handler so that later changes to the shared
                            // dynamic setting object no longer write to disk through this
                            // instance.
                            _serverSetting.ServerSettingDynamic.PropertyChanged -= ServerSettingDynamic_PropertyChanged;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Intentionally ignored
                        LantavoTracer.TraceException(ex);
                    }
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Call this when you want to release all resources that are held onto by this instance.
        /// </summary>
        [LantavoTraceEntryExitAttribute]
        public void Dispose()
        {
            // The class has no finalizer, so disposing is always true here. SuppressFinalize
            // follows the usual dispose pattern.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}

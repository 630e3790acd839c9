/*
 * Builds, opens and tears down the server's WCF service host and everything it depends on,
 * resolving all managers, providers and the server core from a Ninject kernel created for one
 * server type. Create first runs Initialize, which reads the server setting, prepares directories
 * and static data, and for online types finds or creates a machine certificate and re-signs the
 * ClickOnce manifests. Initialize then migrates presets, initializes managers and providers,
 * upgrades media files once and wires licensing. After that Create builds the host with
 * GetServerCoreInstance as its core factory, adds a TCP or offline endpoint and opens it.
 * Initialize fills _serverSetting and the manager fields that almost every other private method
 * reads, so it must run before them. Shutdown closes the host and disposes the managers, and
 * Dispose releases the host, module, kernel and certificate.
 */
namespace De.Lantavo.Server
{
    #region References
    using CERTENROLLLib;

    using De.DorraRo;
    using De.DorraRo.Exceptions;
    using De.DorraRo.Model;
    using De.Lantavo.GraphicsEngine;
    using De.Lantavo.Persistence;

    using Ninject;
    using Ninject.Parameters;

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Security;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Principal;
    using System.ServiceModel;
    using System.ServiceModel.Description;
    using System.ServiceModel.Security;
    using System.Xml;
    using System.Xml.Serialization;

    using Microsoft.Build.Tasks;
    using Microsoft.Build.Tasks.Deployment.ManifestUtilities;
    using Microsoft.Build.Utilities;
    #endregion

    /// <summary>
    /// This class can be used to manage service host instances.
    /// </summary>
    public sealed class LantavoServiceHostManager : IDisposable
    {
        #region Constants
        /// <summary>
        /// File name of the marker written into the static printer directory. Initialize runs the
        /// media upgrade only while this file is absent and writes it afterwards, so the upgrade
        /// happens once per installation unless the file is deleted.
        /// </summary>
        private const string _NameOfMediaXmlUpgradeMarkerFile = "RanUpgrade.txt";
        #endregion

        #region Private Fields
        /// <summary>
        /// Chooses the online and offline paths through LantavoNewToolsPortable.IsOffline and
        /// IsOfflineWithoutPrint, which gate the certificate, printer, directory and endpoint
        /// steps.
        /// </summary>
        private readonly LantavoServerType _serverType;
        private readonly LantavoServerNinjectModule _serverModule;
        /// <summary>
        /// Built once in the constructor from _serverModule; every manager, provider and server
        /// core instance in this class comes from it, and Dispose disposes it.
        /// </summary>
        private readonly IKernel _kernel;
        /// <summary>
        /// Null until Create assigns it; CloseServiceHost and Dispose set it back to null once the
        /// host is closed or aborted.
        /// </summary>
        private LantavoServiceHost<ILantavoService, LantavoServerCore> _serviceHost;
        private ILantavoSettingManager _settingManager;
        /// <summary>
        /// Assigned by Initialize from the setting manager; the directory, certificate, manifest
        /// and printer methods dereference it, so they only work after that assignment.
        /// </summary>
        private LantavoServerSetting _serverSetting;
        /// <summary>
        /// Stays null until Initialize resolves it; InformPowerModeChanged checks for null, so
        /// power events before Create are ignored.
        /// </summary>
        private ILantavoPowerSaveManager _powerSaveManager;
        private ILantavoLicenseManager _licenseManager;
        private ILantavoTargetManager _targetManager;
        private ILantavoMediaManager _mediaManager;
        /// <summary>
        /// GetServerCoreInstance reads ShutdownReason from it through ?., so before Initialize a
        /// null manager counts as "not shutting down".
        /// </summary>
        private ILantavoSessionManager _sessionManager;
        /// <summary>
        /// Set only for online server types and may stay null when the certificate search fails,
        /// because CheckCertificateAndSignage traces its exceptions and returns what it has. It is
        /// passed to the TCP endpoint and disposed in Dispose.
        /// </summary>
        private X509Certificate2 _serviceCertificate;
        private ILantavoUserAccountingManager _userAccountingManager;

        /// <summary>
        /// Set once by Dispose(bool); SignTheClickOnceManifest is the only member that checks it.
        /// </summary>
        private bool _disposed;
        #endregion #region Private Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoServiceHostManager"/> class.
        /// </summary>
        public LantavoServiceHostManager(LantavoServerType serverType)
        {
            this._serverType = serverType;
            // The server type is handed to the module so its bindings can depend on it; no
            // settings are read and no directory is touched until Create runs.
            this._serverModule = new LantavoServerNinjectModule(this._serverType);
            this._kernel = new StandardKernel(this._serverModule);
        }
        #endregion #region Constructors

        #region Static Methodes

        /// <summary>
        /// Creates and installs a self-signed machine certificate through CertEnroll COM objects,
        /// which are created by class id or ProgID. The subject is CN=fullyQualifiedDomainName and
        /// the subject alternative names are altNames plus an optional IPv4 address. The key is
        /// 2048-bit RSA and the hash is SHA256. The enrollment installs the certificate in the
        /// machine context, exports it as a PFX with an empty password and reloads it as an
        /// X509Certificate2 that the caller owns.
        /// </summary>
        private static X509Certificate2 CreateSelfSignedCertificate(string fullyQualifiedDomainName, IEnumerable<string> altNames, byte[] ipV4Address, TimeSpan expirationLength)
        {
            // step 1: create subject name
            CX500DistinguishedName subjectName = (CX500DistinguishedName)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("884E2003-217D-11DA-B2A4-000E7BBB2B09")));
            // The subject is only the CN part, e.g. "srv01.corp.local" becomes
            // "CN=srv01.corp.local".
            subjectName.Encode("CN=" + fullyQualifiedDomainName,
                X500NameFlags.XCN_CERT_NAME_STR_NONE);

            // step 2: create alternative names if any are specified
            CAlternativeNames subjectAlternativeNames = (CAlternativeNames)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("884E2014-217D-11DA-B2A4-000E7BBB2B09")));
            // A null altNames and any blank entries are skipped; the alternative-name extension is
            // still encoded below even when it ends up empty.
            if (altNames != null)
            {
                foreach (string altName in altNames)
                {
                    if (!string.IsNullOrWhiteSpace(altName))
                    {
                        CAlternativeName name = (CAlternativeName)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("884E2013-217D-11DA-B2A4-000E7BBB2B09")));
                        // Each name is stored with the RFC822 name type, the same form
                        // CheckCertificateAndSignage later expects when it compares "RFC822
                        // Name=..." lines against an existing certificate.
                        name.InitializeFromString(AlternativeNameType.XCN_CERT_ALT_NAME_RFC822_NAME, altName);
                        subjectAlternativeNames.Add(name);
                    }
                }
            }
            if (ipV4Address != null && ipV4Address.Length == 4) // IPv4 address
            {
                string base64IpAddress = Convert.ToBase64String(ipV4Address);
                CAlternativeName name = (CAlternativeName)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("884E2013-217D-11DA-B2A4-000E7BBB2B09")));
                name.InitializeFromRawData(AlternativeNameType.XCN_CERT_ALT_NAME_IP_ADDRESS, EncodingType.XCN_CRYPT_STRING_BASE64, base64IpAddress);
                subjectAlternativeNames.Add(name);
            }
            CX509ExtensionAlternativeNames extensionAlternativeNames = (CX509ExtensionAlternativeNames)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("884E2015-217D-11DA-B2A4-000E7BBB2B09")));
            // Encodes the collected names into one extension that is attached to the request
            // further down.
            extensionAlternativeNames.InitializeEncode(subjectAlternativeNames);

            // step 3: create cryptographic key  
            IX509PrivateKey privateKey = (IX509PrivateKey)Activator.CreateInstance(Type.GetTypeFromProgID("X509Enrollment.CX509PrivateKey"));
            // The key is created in the machine context with the key-exchange spec, decrypt and
            // key-agreement usage, and an export flag; the export flag lets CreatePFX below
            // include the private key.
            privateKey.ProviderName = "Microsoft Enhanced RSA and AES Cryptographic Provider";
            privateKey.Length = 2048;
            privateKey.KeySpec = X509KeySpec.XCN_AT_KEYEXCHANGE;
            privateKey.KeyUsage = X509PrivateKeyUsageFlags.XCN_NCRYPT_ALLOW_DECRYPT_FLAG | X509PrivateKeyUsageFlags.XCN_NCRYPT_ALLOW_KEY_AGREEMENT_FLAG;
            privateKey.MachineContext = true;
            privateKey.ExportPolicy = X509PrivateKeyExportFlags.XCN_NCRYPT_ALLOW_EXPORT_FLAG;
            // Generates the key pair now, so the request template below can be initialized from
            // it.
            privateKey.Create();

            CObjectId hashobj = (CObjectId)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("884E2000-217D-11DA-B2A4-000E7BBB2B09")));
            // Object id for SHA256, assigned as the request's hash algorithm before Encode.
            hashobj.InitializeFromAlgorithmName(ObjectIdGroupId.XCN_CRYPT_HASH_ALG_OID_GROUP_ID,
                ObjectIdPublicKeyFlags.XCN_CRYPT_OID_INFO_PUBKEY_ANY,
                AlgorithmFlags.AlgorithmFlagsNone,
                "SHA256");

            // step 4: create cert request template
            CX509CertificateRequestCertificate certificateRequest = (CX509CertificateRequestCertificate)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("884E2043-217D-11DA-B2A4-000E7BBB2B09")));  
            // Binds the request to the machine-context key just created; the empty string means no
            // template name.
            certificateRequest.InitializeFromPrivateKey(X509CertificateEnrollmentContext.ContextMachine, privateKey, string.Empty);
            certificateRequest.Subject = subjectName;
            // Using the subject as issuer is what makes the certificate self-signed.
            certificateRequest.Issuer = subjectName; // the issuer and the subject are the same
            certificateRequest.X509Extensions.Add((CX509Extension)extensionAlternativeNames); // Add the SAN name

            // TimeSpan.Zero leaves NotBefore and NotAfter to CertEnroll's defaults, and
            // CheckCertificateAndSignage always passes Zero. Any other length runs from today's
            // UTC midnight, e.g. 365 days gives a certificate valid from midnight today until
            // midnight 365 days later.
            if (expirationLength != TimeSpan.Zero)
            {
                certificateRequest.NotBefore = DateTime.UtcNow.Date;
                certificateRequest.NotAfter = certificateRequest.NotBefore + expirationLength;
            }
            certificateRequest.HashAlgorithm = hashobj; // Specify the hashing algorithm
            // Encode must come after every property above is set, because the enrollment reads the
            // encoded request and later changes would not be part of it.
            certificateRequest.Encode(); // encode the certificate

            // Start Enrollment.
            IX509Enrollment2 enrollment = (IX509Enrollment2)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("884E2046-217D-11DA-B2A4-000E7BBB2B09")));
            enrollment.InitializeFromRequest(certificateRequest);
            // The machine name becomes the friendly name shown in the certificate store.
            enrollment.CertificateFriendlyName = System.Environment.MachineName;
            string endCert = enrollment.CreateRequest(EncodingType.XCN_CRYPT_STRING_BASE64);
            // The request created on the previous line is installed as its own response;
            // AllowUntrustedCertificate is required because the certificate chains to no trusted
            // root.
            enrollment.InstallResponse(InstallResponseRestrictionFlags.AllowUntrustedCertificate, endCert, EncodingType.XCN_CRYPT_STRING_BASE64, string.Empty);

            // Convert certificate
            var pfxBytes = Convert.FromBase64String(enrollment.CreatePFX(String.Empty, PFXExportOptions.PFXExportChainWithRoot, EncodingType.XCN_CRYPT_STRING_BASE64));
            // MachineKeySet keeps the key in machine key storage and Exportable allows it to be
            // exported again; the caller disposes the returned object.
            return new X509Certificate2(pfxBytes, String.Empty, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable);
        }

        private void SignTheClickOnceManifest(X509Certificate2 cert)
        {
            // This method is the only member that refuses to run after Dispose.
            if (_disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            if (cert == null)
            {
                throw new ArgumentNullException(nameof(cert));
            }

            // print is true and never changes, so the rewrite branch below runs for every manifest
            // whose deployment node is found, even when the codebase already matches.
            bool print = true;
            XmlNode node;

            string edFilePath = string.Empty;
            // Item1 is the application name (file name without ".application") and Item2 the
            // folder setting; an entry whose folder setting is null or empty is skipped.
            List<Tuple<string, string>> applicationNamesAndFolders = new List<Tuple<string, string>>();
            applicationNamesAndFolders.Add(new Tuple<string, string>(this._serverSetting.ClickOncePrintProApplicationName, this._serverSetting.ClickOncePrintProFolderName));
            applicationNamesAndFolders.Add(new Tuple<string, string>(this._serverSetting.ClickOnceTrackApplicationName, this._serverSetting.ClickOnceTrackFolderName));
            applicationNamesAndFolders.Add(new Tuple<string, string>(this._serverSetting.ClickOnceStatusApplicationName, this._serverSetting.ClickOnceStatusFolderName));
            applicationNamesAndFolders.Add(new Tuple<string, string>(this._serverSetting.ClickOnceImageProApplicationName, this._serverSetting.ClickOnceImageProFolderName));
            foreach (var element in applicationNamesAndFolders)
            {
                if(string.IsNullOrEmpty(element.Item2) == false)
                { 
                    // The ClickOnceFileName.
                    try
                    {
                        // The file will get resigned, look up the base folder from the setting.
                        if (Path.IsPathRooted(element.Item2))
                        {
                            // setting is "absolute"
                            edFilePath = element.Item2;
                        }
                        else
                        {
                            // setting is "relative" to repository
                            edFilePath = Path.Combine(
                                Path.Combine(Environment.CurrentDirectory,
                                    this._serverSetting.WebContent),
                                    element.Item2);
                        }

                        var directory = new DirectoryInfo(edFilePath);
                        if (directory.Exists)
                        {
                            var files = directory.GetFiles();
                            FileInfo f = null;
                            foreach (var file in files)
                            {
                                // The match is exact and case-sensitive against
                                // "<Item1>.application"; a manifest with different casing is
                                // reported as not found.
                                if (file.Name == element.Item1 + ".application")
                                {
                                    f = file;
                                    break;
                                }
                            } // select ClickOnce.application

                            if (f != null)
                            {
                                // Reference element (Uri must be escaped with Uri.EscapeDataString) -> codebase="Internal%20Driver/ClickOnceProDeviceInternal.application"
                                // Update Manifest: codebase="http://<host>:<port>/Internal%20Driver/ClickOnceProDeviceInternal.application"
                                var secureResolver = new XmlSecureResolver(new XmlUrlResolver(), this.GetType().Assembly.Evidence);
                                var doc = new XmlDocument
                                      {
                                          XmlResolver = secureResolver
                                      };
                                var settings = new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Document };
                                using (var reader = XmlReader.Create(f.FullName, settings))
                                {
                                    doc.Load(reader);
                                }

                                // Each indexer returns null for a missing child element, so only a
                                // missing deploymentProvider reaches the else branch; a missing
                                // outer element throws NullReferenceException, which the catch
                                // below traces.
                                node = doc["asmv1:assembly"]["deployment"]["deploymentProvider"];
                                if (node != null)
                                {
                                    // A missing codebase attribute throws NullReferenceException
                                    // here, which is traced by the catch for this application.
                                    var path = node.Attributes["codebase"].Value;
                                    var url = string.Format(CultureInfo.InvariantCulture, "http://{0}:{1}/{2}", Dns.GetHostEntry("LocalHost").HostName, this._serverSetting.WebserverPort, Uri.EscapeDataString(element.Item2));
                                    var newCodeBase = string.Format(CultureInfo.InvariantCulture, "{0}/{1}.application", url, Uri.EscapeDataString(element.Item1));

                                    if (path.Equals(newCodeBase, StringComparison.OrdinalIgnoreCase) == false || print)
                                    {
                                        LantavoTracer.TraceInfo(@"The manifest ""{0}"" was edited. The new path is: ""{1}"".", f.FullName, newCodeBase);
                                        node.Attributes["codebase"].Value = newCodeBase;
                                        // The edited manifest is saved before signing because
                                        // SignFile signs the file on disk; signing first and
                                        // saving afterwards would leave the signature over the old
                                        // content.
                                        doc.Save(f.FullName);

                                        // The path is rebuilt from the directory and name and
                                        // points to the same file as f.
                                        SecurityUtilities.SignFile(cert, null, Path.Combine(directory.FullName, element.Item1 + ".application"));

                                        // Now also create a new Setup.Exe
                                        GenerateBootstrapper setup = new GenerateBootstrapper();
                                        setup.ApplicationFile = element.Item1 + ".application";
                                        setup.ApplicationName = element.Item1;
                                        setup.ApplicationRequiresElevation = true;                                       
                                        setup.ApplicationUrl = url;
                                        setup.OutputPath = directory.FullName;
                                        setup.ComponentsLocation = "HomeSite";
                                        setup.BootstrapperItems = new[] { new TaskItem(".NETFramework,Version=v4.5"), new TaskItem("Microsoft.Windows.Installer.4.5") };
                                        // A failed bootstrapper run is only traced; the manifest
                                        // has already been rewritten and signed at this point.
                                        if (setup.Execute())
                                        {
                                            LantavoTracer.TraceInfo("A new bootstrapper was created at '{0}'.", setup.OutputPath);
                                        }
                                        else
                                        {
                                            LantavoTracer.TraceError("Could not create the new bootstrapper for '{0}'", newCodeBase);
                                        }
                                    }
                                    else
                                    {
                                        LantavoTracer.TraceInfo(@"Changing the manifest ""{0}"" not required. The current path is: ""{1}"".", f.FullName, path);
                                    }
                                }
                                else
                                {
                                    LantavoTracer.TraceError("The deployment node could not be found. Manifest file can not be edited.");
                                }
                            }
                            else
                            {
                                LantavoTracer.TraceError(@"The manifest ""{0}"" could not be found.", element.Item1 + ".application");
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceError("The folder {0} could not be found for editing the manifest.", directory.FullName);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception for one application is traced and swallowed, so the loop
                        // continues with the next entry and the caller never sees the failure.
                        LantavoTracer.TraceException(e);
                    }
                }
            }
        }
        #endregion #region Static Methodes

        /// <summary>
        /// Core factory handed to the service host in Create. While the session manager reports a
        /// shutdown reason, it throws LantavoOperationFailedException instead of resolving a core;
        /// otherwise it returns the kernel's LantavoServerCore.
        /// </summary>
        private LantavoServerCore GetServerCoreInstance()
        {
            // If we are in the shutdown process, we are not able to provide any server core instance.
            LantavoShutdownReason? shutdownReason = this._sessionManager?.ShutdownReason;
            if (shutdownReason != null)
            {
                LantavoTracer.TraceInfo("Operation failed because of server shutdown with reason '{0}'.", shutdownReason.Value);
                throw new LantavoOperationFailedException("Operation failed because of server shutdown.");
            }

            try
            {
                // A resolution error is traced here and rethrown, so it reaches the host
                // unchanged.
                return this._kernel.Get<LantavoServerCore>();
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e);
                throw;
            }
        }

        /// <summary>
        /// Closes the host gracefully. CommunicationException and TimeoutException fall back to
        /// Abort and are swallowed; any other exception aborts the host and is rethrown, in which
        /// case _serviceHost keeps its reference.
        /// </summary>
        private void CloseServiceHost()
        {
            try
            {
                if (this._serviceHost != null)
                {
                    this._serviceHost.Close();
                }
            }
            catch (CommunicationException)
            {
                if (this._serviceHost != null)
                {
                    this._serviceHost.Abort();
                }
            }
            catch (TimeoutException)
            {
                if (this._serviceHost != null)
                {
                    this._serviceHost.Abort();
                }
            }
            catch (Exception)
            {
                if (this._serviceHost != null)
                {
                    this._serviceHost.Abort();
                }
                throw;
            }

            // Reached after a successful close or a swallowed communication or timeout failure, so
            // the next Create builds a fresh host.
            this._serviceHost = null;
        }

        /// <summary>
        /// Reads all needed settings for managers and providers from the database.
        /// </summary>
        private void Initialize()
        {
            try
            {
                // The setting manager is resolved first because _serverSetting and the server data
                // directory come from it and every later step reads them.
                this._settingManager = this._kernel.Get<ILantavoSettingManager>();
                LantavoTracer.TraceInfo("Getting ServerSetting.");
                this._serverSetting = this._settingManager.ServerSetting;
                LantavoTracer.TraceInfo("Checking/Creating Directories.");
                // Directories are created before the static scanner and resource data below are
                // copied into them.
                this.CheckOrCreateServerDirectories(_settingManager.ServerDataDirectory);
                LantavoTracer.TraceInfo("Filling scanners.");
                this.CreateOrUpdateStaticScannerDirectory();
                LantavoTracer.TraceInfo("Filling resources.");
                this.CreateResourceDirectory(); // should only be done if folder does not exist

                // Only online server types look up or create a certificate and re-sign the
                // ClickOnce manifests; the result may be null if anything failed.
                if (!LantavoNewToolsPortable.IsOffline(this._serverType))
                {
                    LantavoTracer.TraceInfo("Check Certificate And Signage.");
                    this._serviceCertificate = this.CheckCertificateAndSignage(this._serverSetting.CertificateThumbprint);
                }
                // check if folder exists before migrating preset files
                var presetFileFolderExists = System.IO.Directory.Exists(_serverSetting.StaticPrinterDirectory);
                LantavoNewToolsPortable.ExecuteCallbackWithSurroundTracing("Migrating Preset Files", false, () => LantavoPresetXmlManagement.MigratePresetFiles(_serverSetting.DatabaseDirectory));
                LantavoTracer.TraceInfo("Initializing Managers.");
                // Managers are initialized before providers and before the manager fields below
                // are assigned, so those fields refer to initialized managers.
                this.InitializeManagers();
                LantavoTracer.TraceInfo("Initializing Providers.");
                this.InitializeProviders();

                // These fields are resolved from the kernel again after InitializeManagers; the
                // later steps, Shutdown and the event handlers use them.
                this._powerSaveManager = this._kernel.Get<ILantavoPowerSaveManager>();
                this._licenseManager = this._kernel.Get<ILantavoLicenseManager>();
                this._targetManager = this._kernel.Get<ILantavoTargetManager>();
                this._mediaManager = this._kernel.Get<ILantavoMediaManager>();
                this._sessionManager = this._kernel.Get<ILantavoSessionManager>();
                this._userAccountingManager = this._kernel.Get<ILantavoUserAccountingManager>();

                // Types that are offline without print skip the printer update and the media
                // upgrade entirely.
                if (!LantavoNewToolsPortable.IsOfflineWithoutPrint(this._serverType))
                {
                    LantavoTracer.TraceInfo("Updating printers.");
                    this.UpdateStaticPrinters();

                    var markerFilePath = Path.Combine(_serverSetting.StaticPrinterDirectory, _NameOfMediaXmlUpgradeMarkerFile);

                    // No static printer folder at startup means a clean installation with no older
                    // media files, so the marker is written at once with the UTC time, assembly
                    // version and reason, and no upgrade runs.
                    if (presetFileFolderExists == false)
                    {
                        // if StaticPrinterDirectory doesn't exist, no migration needed
                        using (var sw = File.CreateText(markerFilePath))
                        {
                            sw.WriteLine(DateTime.UtcNow);
                            sw.WriteLine(this.GetType().Assembly.GetName().Version.ToString());
                            sw.WriteLine("Set because static printer folder did not exist.");
                        }
                        LantavoTracer.TraceWarning("Clean start detected. Wrote marker file at: {0}. No media upgrade required.", markerFilePath);
                    }
                    else
                    {

                        // Path.Combine with one argument returns that path unchanged; the upgrade
                        // runs only while no marker file exists.
                        if (File.Exists(Path.Combine(markerFilePath)) == false)
                        {
                            LantavoTracer.TraceWarning("No marker file found at {0}. Media upgrade required.", markerFilePath);
                            try
                            {
                                var upgradedMediaXmls = new List<string>();

                                // Collects distinct (MediaTemplatesPath, MediaGroupId) pairs from
                                // all available printers and drops empty paths; anonymous types
                                // compare by value, so printers with (A,1), (A,1) and (B,2) lead
                                // to two upgrade calls.
                                foreach (var c in this._targetManager.AvailablePrinterInfos.Select(x => new { x.Template.MediaTemplatesPath, x.Template.MediaGroupId }).Distinct().Where(x => !string.IsNullOrEmpty(x.MediaTemplatesPath)))
                                {
                                    // One failing template path is traced and the rest still run;
                                    // the marker is still written afterwards, so a failed path is
                                    // not retried on the next start.
                                    try
                                    {
                                        upgradedMediaXmls.AddRange(this._mediaManager.UpgradeExistingMediaToLatestVersion(c.MediaTemplatesPath, c.MediaGroupId));
                                    }
                                    catch (Exception e)
                                    {
                                        LantavoTracer.TraceException(e, "Could not successfully upgrade the media.xml related to template path: {0}.", c.MediaTemplatesPath);
                                    }
                                }

                                try
                                {
                                    // The marker lists every media.xml upgraded successfully; if
                                    // writing it fails with IOException, no marker exists and the
                                    // whole upgrade runs again on the next start.
                                    using (var sw = File.CreateText(markerFilePath))
                                    {
                                        sw.WriteLine(DateTime.UtcNow);
                                        sw.WriteLine(GetType().Assembly.GetName().Version.ToString());
                                        foreach (var mdeiaXmlPath in upgradedMediaXmls)
                                        {
                                            sw.WriteLine("Upgraded " + mdeiaXmlPath + " successfully.");
                                            LantavoTracer.TraceWarning("Upgraded {0} successfully.", mdeiaXmlPath);
                                        }
                                    }
                                }
                                catch (IOException ie)
                                {
                                    LantavoTracer.TraceException(ie, "Could not successfully write the marker file.");
                                }

                            }
                            catch (Exception e)
                            {
                                // Catches failures outside the per-path loop, such as reading the
                                // available printers, and traces them without stopping Initialize.
                                LantavoTracer.TraceException(e, "Could not successfully update the media.xml to version v2.4.");
                            }

                        }
                        else
                        {
                            LantavoTracer.TraceWarning("Found an existing marker file at {0}. No media upgrade required.", markerFilePath);
                        }
                    }
                }
                // Licensing is wired only for online types and needs _targetManager and
                // _licenseManager, which were resolved above.
                if (!LantavoNewToolsPortable.IsOffline(this._serverType))
                {
                    LantavoTracer.TraceInfo("Initializing Software Protection.");
                    this.InitializeSoftwareProtection();
                }
            }
            catch (Exception e)
            {
                // Any failure not handled by an inner step is traced and rethrown to Create, which
                // traces and rethrows it again.
                LantavoTracer.TraceException(e);
                throw;
            }
        }

        /// <summary>
        /// Returns the certificate the server should use, searching the local machine store in this
        /// order: the configured thumbprint, a chain-valid certificate whose subject matches the
        /// FQDN, then any certificate with that subject whose alternative-name text matches the
        /// expected names and IPv4 exactly. If none is found it creates a self-signed one. The
        /// chosen certificate signs the ClickOnce manifests, and exceptions are traced and
        /// swallowed, so the result may be null.
        /// </summary>
        private X509Certificate2 CheckCertificateAndSignage(string certificateThumbprint)
        {
            X509Certificate2 foundCertificate = null;
            X509Certificate2 createdCertificate = null;

            try
            {

                using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
                {
                    store.Open(OpenFlags.OpenExistingOnly);
                    // httpDomain is the fully qualified name from resolving the machine name;
                    // httpIpDomain is the plain host name.
                    var httpDomain = Dns.GetHostEntry(System.Environment.MachineName).HostName;
                    var httpIpDomain = Dns.GetHostName();

                    // search https://LantavoServer.TLD name (X509Name, SAN Name RFC822)
                    var dnsNames = new List<string>();
                    NetworkInterface[] networkinterfaces = NetworkInterface.GetAllNetworkInterfaces();
                    // For each interface that is up and has a DNS suffix different from the FQDN,
                    // "host.suffix" is added, e.g. host srv01 and suffix corp.local give
                    // "srv01.corp.local".
                    foreach (NetworkInterface networkinterface in networkinterfaces.Where(x => x.OperationalStatus == OperationalStatus.Up))
                    {
                        IPInterfaceProperties interfaceProperties = networkinterface.GetIPProperties();
                        if (string.IsNullOrEmpty(interfaceProperties.DnsSuffix) == false 
                            && interfaceProperties.DnsSuffix.Equals(httpDomain, StringComparison.OrdinalIgnoreCase) == false)
                        {
                            dnsNames.Add(string.Format(CultureInfo.InvariantCulture, "{0}.{1}", httpIpDomain, interfaceProperties.DnsSuffix));
                        }
                    }
                    // The plain host name is added only when it is neither already listed nor
                    // equal to the FQDN, so the alternative names hold no duplicates.
                    if (dnsNames.Contains(httpIpDomain, StringComparer.OrdinalIgnoreCase) == false
                        // Avoid duplicate entries in SubjectAlternativeName
                        && !string.Equals(httpIpDomain, httpDomain, StringComparison.OrdinalIgnoreCase))
                    {
                        dnsNames.Add(httpIpDomain);
                    }

                    // Prevent - The certificate key usage extension is missing or invalid. Error #2148007945 Error
                    // [One of multiple]  https://blogs.technet.microsoft.com/pki/2013/06/07/additional-requirements-to-know-when-using-certificates-for-ssl-authentication/
                    IPAddress ipV4 = LantavoNewTools.GetFirstLocalIPv4(NetworkInterfaceType.Ethernet);
                    string signedIpV4 = string.Empty;
                    foreach (var dnsName in dnsNames)
                    {
                        signedIpV4 += string.Format(CultureInfo.InvariantCulture, @"RFC822 Name={0}{1}", dnsName, Environment.NewLine);
                    }
                    signedIpV4 += string.Format(CultureInfo.InvariantCulture, @"IP Address={0}{1}", ipV4.ToString(), Environment.NewLine);

                    // search X509 Name
                    if (string.IsNullOrEmpty(certificateThumbprint) == false)
                    {
                        LantavoTracer.TraceInfo("Search for certificate with thumbprint('" + certificateThumbprint + "')");
                        // validOnly is false, so a configured thumbprint is used even when its
                        // chain does not validate; the first match wins.
                        foundCertificate = store.Certificates.Find(X509FindType.FindByThumbprint, certificateThumbprint, false).OfType<X509Certificate2>().FirstOrDefault();
                    }
                    if (foundCertificate != null)
                    {
                        LantavoTracer.TraceInfo("CA-signed certificate found from thumbprint: '" + foundCertificate.SubjectName.Name + "'");
                    }

                    if (foundCertificate == null)
                    {
                        LantavoTracer.TraceInfo("Search for CA-signed certificate by FQDN: ('" + httpDomain + "')");
                        // validOnly is true, so only certificates that pass chain validation are
                        // found here; with several matches the first is taken.
                        var found = store.Certificates.Find(X509FindType.FindBySubjectName, httpDomain, true).OfType<X509Certificate2>();
                        foundCertificate = found.FirstOrDefault();
                        if (found.Count() > 1)
                        {
                            LantavoTracer.TraceInfo(string.Format("{0} CA-signed certificates found -> use fist one", found.Count()));
                        }
                    }
                    if (foundCertificate != null)
                    {
                        LantavoTracer.TraceInfo("CA-signed certificate found: '" + foundCertificate.SubjectName.Name + "'");
                    }
                    else
                    {
                        // search every type of certificate by host name
                        var found = store.Certificates.Find(X509FindType.FindBySubjectName, httpDomain, false).OfType<X509Certificate2>();
                        if (found.Count() > 1)
                        {
                            LantavoTracer.TraceInfo(string.Format("{0} certificates found -> check extensions", found.Count()));
                        }
                        foreach (var fitem in found)
                        {
                            var ex = fitem.Extensions.GetEnumerator();
                            while (ex.MoveNext())
                            {
                                var extension = ex.Current;
                                // Only the two alternative-name extension OIDs are compared; every
                                // other extension is skipped.
                                if (extension.Oid.Value == "2.5.29.7"
                                    || extension.Oid.Value == "2.5.29.17")
                                {
                                    // http://www.oid-info.com/get/2.5.29.17	Alternative Name PKIX
                                    if (string.Compare(extension.Format(true), signedIpV4, StringComparison.OrdinalIgnoreCase) == 0) // try to find a certificate with a correct IPv4 / DNS hostname combination
                                    {
                                        foundCertificate = fitem;                     
                                    }
                                }
                                // Stops at the first matching extension and, through the check
                                // below, at the first matching certificate.
                                if (foundCertificate != null)
                                {
                                    break;
                                }
                            }
                            if (foundCertificate != null)
                            {
                                break;
                            }
                        }
                        if (foundCertificate != null)
                        {
                            LantavoTracer.TraceInfo("Self-signed certificate found: '" + foundCertificate.SubjectName.Name + "'");
                        }

                    }

                    if (foundCertificate == null)
                    {
                        // create new certificate by hand without additional program
                        createdCertificate = CreateSelfSignedCertificate(httpDomain, dnsNames, ipV4.GetAddressBytes(), TimeSpan.Zero);
                        foundCertificate = createdCertificate;
                        if (foundCertificate != null)
                        {
                            LantavoTracer.TraceInfo("New self-signed certificate created.");
                        }
                    }

                    // finally sign the manifest                
                    this.SignTheClickOnceManifest(foundCertificate);

                    // Clearing this reference hands the created certificate to the return value,
                    // so the finally block disposes it only when an exception was thrown between
                    // creation and this line.
                    createdCertificate = null;
                }
            }
            catch (Exception e)
            {
                // Certificate failures are traced and swallowed, so startup continues and Create
                // passes a null certificate on.
                LantavoTracer.TraceException(e);
            }
            finally
            {
                if (createdCertificate != null)
                {
                    createdCertificate.Dispose();
                }
            }

            return foundCertificate;
        }

        /// <summary>
        /// Initializes the managers that are configured by the server setting.
        /// </summary>
        private void InitializeManagers()
        {
            // The graphics core command manager is configured from the GFF and graphics engine
            // settings only for types that can print.
            if (!LantavoNewToolsPortable.IsOfflineWithoutPrint(this._serverType))
            {
                var graphicsCoreCommandManager = this._kernel.Get<ILantavoGraphicsCoreCommandManager>();
                graphicsCoreCommandManager?.Initialize(
                    this._serverSetting.NumberOfGffThreads,
                    this._serverSetting.GffKillIdleGraphicsEngines,
                    this._serverSetting.GraphicsEngineDataPath,
                    this._serverSetting.GraphicsEngineDebugPath,
                    this._serverSetting.GffVerboseMode,
                    this._serverSetting.MaximumTextRenderSize,
                    this._serverSetting.UseCheckGamutEx);
            }

            // All managers are resolved up front and then initialized in a fixed order; the ?.
            // calls below skip any manager the kernel resolves as null.
            var mediaManager = this._kernel.Get<ILantavoMediaManager>();
            var jobManager = this._kernel.Get<ILantavoJobManager>();
            var engineJobManager = this._kernel.Get<ILantavoEngineJobManager>();
            var scanJobManager = this._kernel.Get<ILantavoScanJobManager>();
            var previewManager = this._kernel.Get<ILantavoPreviewManager>();
            var targetManager = this._kernel.Get<ILantavoTargetManager>();
            var tagManager = this._kernel.Get<ILantavoTagManager>();
            var filePoolManager = this._kernel.Get<ILantavoFilePoolManager>();
            var sessionManager = this._kernel.Get<ILantavoSessionManager>();
            var pageSizeManager = this._kernel.Get<ILantavoPageSizeManager>();
            var printQualityPresetManager = this._kernel.Get<ILantavoPresetManager<LantavoPrintQualityPreset>>();
            var scanQualityPresetManager = this._kernel.Get<ILantavoPresetManager<LantavoScanQualityPreset>>();
            var stampPresetManager = this._kernel.Get<ILantavoStampPresetManager>();
            var foldingPresetManager = this._kernel.Get<ILantavoPresetManager<LantavoFoldingPreset>>();
            var hpglPresetManager = this._kernel.Get<ILantavoPresetManager<LantavoHpglPreset>>();
            var psPresetManager = this._kernel.Get<ILantavoPresetManager<LantavoPsPreset>>();
            var fileOutputFormatManager = this._kernel.Get<ILantavoPresetManager<LantavoFileFormatOutputPreset>>();
            var scalingPlacementsPresetManager = this._kernel.Get<ILantavoPresetManager<LantavoScalingPlacementPreset>>();
            var templateManager = this._kernel.Get<ILantavoTemplateManager>();
            var fontManager = this._kernel.Get<ILantavoPresetManager<LantavoFontEntry>>();
            var imageManager = this._kernel.Get<ILantavoPresetManager<LantavoImageEntry>>();
            var accountingTierManager = this._kernel.Get<ILantavoPresetManager<LantavoAccountingTierEntry>>();
            var notificationManager = this._kernel.Get<ILantavoNotificationManager>();
            var accountingLogManager = this._kernel.Get<ILantavoAccountingLogManager>();
            var mailboxManager = this._kernel.Get<IMidaNorManager>();
            var softwareUpdateManager = this._kernel.Get<ILantavoSoftwareUpdateManager>();
            var scannerManager = this._kernel.Get<ILantavoScannerManager>();
            var userAccountingManager = this._kernel.Get<ILantavoUserAccountingManager>();
            var hotfolderManager = this._kernel.Get<ILantavoPresetManager<LantavoHotFolderPreset>>();
            var emailDriverManager = this._kernel.Get<ILantavoPresetManager<LantavoEmailPrintPreset>>();
            var colorProfileManager = this._kernel.Get<ILantavoPresetManager<LantavoColorProfile>>();
            var graphicsEngineManager = this._kernel.Get<ILantavoGraphicsEngineManager>();
            var powerSaveManager = this._kernel.Get<ILantavoPowerSaveManager>();
            var fileTransferManager = this._kernel.Get<ILantavoFileTransferManager>();
            var technicalLabelPresetMananager = this._kernel.Get<ILantavoPresetManager<LantavoTechnicalLabelPreset>>();

            // Session, target and tag managers come first, and the media manager receives the file
            // transfer manager. Shutdown disposes these managers largely in reverse order.
            sessionManager?.Initialize();
            targetManager?.Initialize();
            tagManager?.Initialize();

            mediaManager?.Initialize(fileTransferManager);
            filePoolManager?.Initialize();
            jobManager?.Initialize();

            // TraceWriteLine writes to the console as well as the trace, so this step is visible
            // when the server runs in a console.
            TraceWriteLine("Initializing UserAccountingManager ...");
            userAccountingManager?.Initialize();
            TraceWriteLine("Initializing UserAccountingManager done.");

            engineJobManager?.Initialize();
            scanJobManager?.Initialize();
            previewManager?.Initialize();
            pageSizeManager?.Initialize();
            printQualityPresetManager?.Initialize();
            scanQualityPresetManager?.Initialize();
            stampPresetManager?.Initialize();
            fontManager?.Initialize();
            imageManager?.Initialize();
            foldingPresetManager?.Initialize();
            hpglPresetManager?.Initialize();
            psPresetManager?.Initialize();
            fileOutputFormatManager?.Initialize();
            scalingPlacementsPresetManager?.Initialize();
            technicalLabelPresetMananager?.Initialize();
            accountingTierManager?.Initialize();
            templateManager?.Initialize();
            notificationManager?.Initialize();
            mailboxManager?.Initialize();
            softwareUpdateManager?.Initialize();
            scannerManager?.Initialize();
            accountingLogManager?.Initialize();
            hotfolderManager?.Initialize();
            emailDriverManager?.Initialize();
            colorProfileManager?.Initialize();
            graphicsEngineManager?.Initialize();
            powerSaveManager?.Initialize();
        }

        /// <summary>
        /// Initializes the providers that are configured by the server setting.
        /// </summary>
        private void InitializeProviders()
        {
            // The provider instances resolved from the kernel are attached to the providers object
            // as properties.
            var providers = this._kernel.Get<ILantavoProviders>();
            providers.FileFormatOutputPresetProvider = this._kernel.Get<ILantavoListEntryProvider<LantavoFileFormatOutputPreset>>();
            providers.FoldingPresetProvider = this._kernel.Get<ILantavoListEntryProvider<LantavoFoldingPreset>>();
            providers.StampPresetProvider = this._kernel.Get<ILantavoStampPresetProvider>();
        }

        /// <summary>
        /// Merges the StaticPrinter folder shipped beside the executable into the configured static
        /// printer directory. Two XML files are replaced when necessary, then each printer
        /// subfolder is passed to the target manager, which must already be assigned. Only
        /// IOException is caught; other exceptions reach Initialize, which rethrows them.
        /// </summary>
        private void UpdateStaticPrinters()
        {
            var target = _serverSetting.StaticPrinterDirectory;
            var source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"StaticPrinter");

            try
            {
                LantavoTracer.TraceInfo("Trying to merge data over from '{0}' to '{1}'.", source, target);

                var staticPrinterDirs = new DirectoryInfo(source);
                if (staticPrinterDirs.Exists)
                {

                    LantavoXmlManager.ReplaceXmlIfNecessary("MediaTypeSlots.XML", source, target);
                    LantavoXmlManager.ReplaceXmlIfNecessary("DitherModeMetaInfo.XML", source, target);

                    // A source folder without subfolders is only traced as empty; the two XML
                    // replacements above have already run by then.
                    if (staticPrinterDirs.EnumerateDirectories().Any())
                    {
                        // The target manager reads each printer definition itself, with the printer
                        // state of the OpenApi subtype.
                        foreach (var printerDir in staticPrinterDirs.GetDirectories())
                        {
                            _targetManager.AddOrUpdateAvailablePrinter(printerDir.FullName);
                        }
                        LantavoTracer.TraceInfo("Successfully merged the static printer data.");
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("The static printer source path '{0}' exists, but contains no data.", source);
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("The static printer source path '{0}' does not exist.", source);
                }
            }
            catch (IOException e)
            {
                LantavoTracer.TraceError("Could not merge data over from '{0}' to '{1}': {2}", source, target, LantavoNewToolsPortable.MessageAndType(e));
            }
        }

        /// <summary>
        /// The printer serial number is pushed to the license manager only when the host printer's
        /// product info can be reached; the TargetChanged subscription is added either way, so
        /// licensing follows later target changes.
        /// </summary>
        private void InitializeSoftwareProtection()
        {
            if (this._targetManager != null && this._targetManager.HostPrinter != null && this._targetManager.HostPrinter.PrinterStateInfo != null && this._targetManager.HostPrinter.PrinterStateInfo.ProductInfo != null)
            {
                SetPsnToLicenseManager(this._licenseManager, this._targetManager);
            }

            this._targetManager.TargetChanged += this.TargetManager_TargetChanged;
        }

        /// <summary>
        /// Parses the host printer's serial number as an invariant Int32 and stores it in
        /// licenseManager.Psn. An empty, non-numeric or out-of-range serial leaves the value at 0,
        /// e.g. "123456" gives 123456 while "AB12" traces a warning and gives 0. Callers must make
        /// sure the HostPrinter chain is non-null, because the first trace dereferences it.
        /// </summary>
        private static void SetPsnToLicenseManager(ILantavoLicenseManager licenseManager, ILantavoTargetManager targetManager)
        {
            LantavoTracer.TraceInfo(@"{0} is HostPrinter. Updating licenses for Serial Number: {1}, Product Name: {2}, Product Number: {3}.", targetManager.HostPrinter.DisplayName, targetManager.HostPrinter.PrinterStateInfo.ProductInfo.SerialNumber, targetManager.HostPrinter.PrinterStateInfo.ProductInfo.ProductName, targetManager.HostPrinter.PrinterStateInfo.ProductInfo.ProductNumber);

            int convertedPsn = 0;

            if (!string.IsNullOrEmpty(targetManager.HostPrinter.PrinterStateInfo.ProductInfo.SerialNumber)) 
            {
                try
                {
                    convertedPsn = Convert.ToInt32(targetManager.HostPrinter.PrinterStateInfo.ProductInfo.SerialNumber,
                        System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    LantavoTracer.TraceWarning("Cannot convert the printer serial number from '{0}'. The error message is '{1}'.", targetManager.HostPrinter.PrinterStateInfo.ProductInfo.SerialNumber, LantavoNewToolsPortable.MessageAndType(e));
                }
            }
            else
            {
                LantavoTracer.TraceError("Cannot convert the printer serial number from an empty string");
            }

            // Psn is always assigned, so a failed conversion replaces an earlier valid value with
            // 0.
            licenseManager.Psn = convertedPsn;
        }

        /// <summary>
        /// For types that can print, the temp folder and update repository are cleared and
        /// recreated, the preview, job, mailbox and graphics engine folders are ensured, and
        /// program data log files are created under baseFolder, which Initialize passes as the
        /// server data directory. The folders after the if block are ensured for all types.
        /// </summary>
        private void CheckOrCreateServerDirectories(string baseFolder)
        {
            if (!LantavoNewToolsPortable.IsOfflineWithoutPrint(this._serverType))
            {
                // When the server starts the temporary folder will be recreated to delete any resources that might be still in use by other applications.
                LantavoNewTools.CreateOrClearDirectory(LantavoNewTools.GetTempPath(), false);
                LantavoNewTools.CreateOrClearDirectory(this._serverSetting.UpdateRepository, false);
                LantavoNewTools.CheckOrCreateDirectory(this._serverSetting.PreviewDirectory);
                LantavoNewTools.CheckOrCreateDirectory(this._serverSetting.JobDataDirectory);
                LantavoNewTools.CheckOrCreateDirectory(this._serverSetting.MailboxDirectory);
                LantavoNewTools.CheckOrCreateDirectory(this._serverSetting.GraphicsEngineDataPath);
                LantavoLogFileManager.TryCreateProgramDataFiles(baseFolder);
            }
            // These folders are needed by every server type, including offline types.
            // The target and accounting log managers, which every server type initializes, need these two as well.
            LantavoNewTools.CheckOrCreateDirectory(this._serverSetting.PrinterDirectory);
            LantavoNewTools.CheckOrCreateDirectory(this._serverSetting.AccountingLogDirectory);
            LantavoNewTools.CheckOrCreateDirectory(this._serverSetting.ScannerDirectory);
            LantavoNewTools.CheckOrCreateDirectory(this._serverSetting.DatabaseDirectory);
            LantavoNewTools.CheckOrCreateDirectory(this._serverSetting.FilePoolDirectory);
        }

        /// <summary>
        /// Copies each StaticScanner subfolder shipped beside the executable into the configured
        /// static scanner directory and then copies the top-level files. The target directory is
        /// created even when the source is missing, and an IOException is traced instead of
        /// stopping startup.
        /// </summary>
        private void CreateOrUpdateStaticScannerDirectory()
        {
            var source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"StaticScanner");

            // copy folder tree structure and overwrite existing files            
            LantavoNewTools.CheckOrCreateDirectory(this._serverSetting.StaticScannerDirectory);

            try
            {
                var staticScannerDirs = new DirectoryInfo(source);
                LantavoTracer.TraceInfo("Trying to merge data over from {0} to {1}", source, this._serverSetting.StaticScannerDirectory);
                if (staticScannerDirs.Exists)
                {
                    if (staticScannerDirs.EnumerateDirectories().Any())
                    {
                        foreach (var scannerDir in staticScannerDirs.GetDirectories())
                        {
                            LantavoNewTools.Copy(scannerDir, Path.Combine(this._serverSetting.StaticScannerDirectory, scannerDir.Name), true, true);
                        }
                        LantavoTracer.TraceInfo("Successfully copied the static scanner data");
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("The static scanner source path \"{0}\" exists, but contains no data.", source);
                    }

                    LantavoNewTools.SaveCopyAllFiles(staticScannerDirs, this._serverSetting.StaticScannerDirectory, false);
                }
                else
                {
                    LantavoTracer.TraceWarning("The static scanner source path \"{0}\" does not exist.", source);
                }
            }
            catch (IOException)
            {
                LantavoTracer.TraceError("Could not merge data over from {0} to {1}", source, this._serverSetting.StaticScannerDirectory);
            }
        }

        /// <summary>
        /// Copies the shipped Resource folder only when the target resource directory does not
        /// exist yet, so edits made there survive restarts; once the directory exists, newly
        /// shipped resources are not copied.
        /// </summary>
        private void CreateResourceDirectory()
        {
            // do not overwrite existing files
            if (!System.IO.Directory.Exists(this._serverSetting.ResourceDirectory))
            {
                LantavoNewTools.CheckOrCreateDirectory(this._serverSetting.ResourceDirectory);
                var source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resource");
                try
                {
                    var staticResourceDir = new DirectoryInfo(source);
                    LantavoTracer.TraceInfo("Trying to merge data over from {0} to {1}", source, this._serverSetting.ResourceDirectory);
                    if (staticResourceDir.Exists)
                    {
                        // limitation is only one layer deep
                        if (staticResourceDir.EnumerateDirectories().Any() || staticResourceDir.EnumerateFiles().Any())
                        {
                            foreach (var resourceSubDir in staticResourceDir.GetDirectories())
                            {
                                LantavoNewTools.Copy(resourceSubDir, Path.Combine(this._serverSetting.ResourceDirectory, resourceSubDir.Name), true, false);
                            }
                            LantavoNewTools.SaveCopyAllFiles(staticResourceDir, this._serverSetting.ResourceDirectory, false);
                            LantavoTracer.TraceInfo("Successfully copied the static resource data");
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("The static resource source path \"{0}\" exists, but contains no data.", source);
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("The static resource source path \"{0}\" does not exist.", source);
                    }
                }
                catch (IOException)
                {
                    LantavoTracer.TraceError("Could not merge data over from {0} to {1}", source, this._serverSetting.ResourceDirectory);
                }
            }
        }

        /// <summary>
        /// Re-applies the host printer's serial number to the license manager after each target
        /// change. Unlike the startup path, an empty serial leaves the current Psn untouched
        /// instead of setting it to 0. All exceptions are traced here, so none reach the code that
        /// raised the event.
        /// </summary>
        private void TargetManager_TargetChanged(object sender, LantavoTargetChangedEventArgs e)
        {
            if (e != null)
            {
                try
                {
                    if (this._targetManager != null && this._targetManager.HostPrinter != null && this._targetManager.HostPrinter.PrinterStateInfo != null && this._targetManager.HostPrinter.PrinterStateInfo.ProductInfo != null)
                    {
                        if (!string.IsNullOrEmpty(this._targetManager.HostPrinter.PrinterStateInfo.ProductInfo.SerialNumber))
                        {
                            SetPsnToLicenseManager(this._licenseManager, this._targetManager);
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("Current HostPrinter has no serial number. Required license cannot be set up. system will re-check on next target changed event.");
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("No valid HostPrinter found to get the serial number. Required license cannot be set up.");
                    }
                }
                catch (Exception f)
                {
                    LantavoTracer.TraceException(f);
                }
            }
            else
            {
                LantavoTracer.TraceError("TargetChanged was called without a valid TargetChangedEventArgs object");
            }
        }
        /// <summary>
        /// Only traces the fault; the host is not closed, aborted or recreated here.
        /// </summary>
        private void ServiceHost_Faulted(object sender, EventArgs e)
        {
            LantavoTracer.TraceWarning("The service host transitioned into the fault state.");
        }

        /// <summary>
        /// Null input is ignored; anything else goes to both the console and the trace.
        /// </summary>
        public static void TraceWriteLine(string issue)
        {
            if (issue != null)
            {
                LantavoNewTools.ConsoleWriteLine(issue);
                LantavoTracer.TraceInfo(issue);
            }
        }

        /// <summary>
        /// Converts the mode by name to Microsoft.Win32.PowerModes with Enum.Parse, so each
        /// LantavoPowerMode value needs a PowerModes member of the same name, otherwise
        /// ArgumentException reaches the caller. Calls before Initialize, while the field is still
        /// null, do nothing.
        /// </summary>
        public void InformPowerModeChanged(LantavoPowerMode mode)
        {
            if (this._powerSaveManager != null)
            {
                LantavoTracer.TraceInfo("call _powerSaveManager.InformPowerModeChanged(): " + mode.ToString());
                this._powerSaveManager.InformPowerModeChanged((Microsoft.Win32.PowerModes)Enum.Parse(typeof(Microsoft.Win32.PowerModes), mode.ToString()));
            }
        }


        #region Public methods
        /// <summary>
        /// Creates a new and server instance.
        /// </summary>
        public void Create()
        {
            try
            {
                // Only a host in the Opened state is closed before rebuilding; close errors are
                // traced so that creation continues.
                if (this._serviceHost != null && this._serviceHost.State == CommunicationState.Opened)
                {
                    try
                    {
                        this.CloseServiceHost();
                    }
                    catch (Exception e)
                    {
                        LantavoTracer.TraceException(e);
                    }
                }

                // Initialize runs in full on every Create, so settings, directories, certificates
                // and managers are refreshed each time.
                this.Initialize();

                LantavoTracer.TraceInfo("Creating service host...");
                // The host receives GetServerCoreInstance as a factory, so it gets its core from
                // the kernel rather than from a fixed instance.
                this._serviceHost = new LantavoServiceHost<ILantavoService, LantavoServerCore>(this.GetServerCoreInstance);

                if (!LantavoNewToolsPortable.IsOffline(this._serverType))
                {
                    // The domain information and the domain setting are only read and traced here;
                    // they do not change the endpoint setup.
                    var domaininfo = this._settingManager.GetDomainInformation();
                    var isPartOfDomain = domaininfo.isPartOfDomain;
                    var domainName = domaininfo.domainName;
                    LantavoTracer.TraceInfo($"isPartOfDomain={(isPartOfDomain == true)}");
                    if (domainName != null)
                    {
                        LantavoTracer.TraceInfo("domainName='" + domainName + "'");
                    }
                    else
                    {
                        LantavoTracer.TraceInfo("domainName='<null>'");
                    }
                    var isActiveDirectoryEnabled = this._userAccountingManager.DomainSetting.IsActive();
                    LantavoTracer.TraceInfo($"DomainSetting.IsActive()={isActiveDirectoryEnabled}");
                    // Windows client credentials would apply only when the machine is in a domain and
                    // the domain setting is active; the binding authenticates no client, so it is traced only.
                    var useClientCredentialTypeWindows = isPartOfDomain == true && isActiveDirectoryEnabled;
                    LantavoTracer.TraceInfo($"useClientCredentialTypeWindows={useClientCredentialTypeWindows}");
                    // The configured thumbprint picks the certificate; a missing certificate is passed as null.
                    this._serviceHost.SetupTcpEndpointAndBinding(this._serverSetting.SystemSetting.UseTransportSecurity, this._serverSetting.CertificateThumbprint, this._serviceCertificate);
                }
                else
                {
                    // Clear Endpoints first!
                    this._serviceHost.Description.Endpoints.Clear();
                    this._serviceHost.SetupOfflineEndpointAndBinding();
                }


                // The handler is attached before Open, so a fault raised while opening is traced
                // too.
                this._serviceHost.Faulted += this.ServiceHost_Faulted;

                // If Open fails, the exception is traced and rethrown, and _serviceHost keeps the
                // unopened host.
                this._serviceHost.Open();

                LantavoTracer.TraceInfo("  -> done.");
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e);
                throw;
            }
        }

        /// <summary>
        /// Shuts down the server instance.
        /// </summary>
        public void Shutdown()
        {
            try
            {
                try
                {
                    this.CloseServiceHost();
                }
                catch (Exception e)
                {
                    LantavoTracer.TraceException(e);
                }

                LantavoTracer.TraceInfo("Getting all Managers for disposal.");


                // dispose in reverse order from InitializeManagers
                _powerSaveManager.DisposeIfDisposable();
                var settingManager = this._kernel.Get<ILantavoSettingManager>();
                settingManager.DisposeIfDisposable();
                var graphicsEngineManager = this._kernel.Get<ILantavoGraphicsEngineManager>();
                graphicsEngineManager.DisposeIfDisposable();
                var colorProfileManager = this._kernel.Get<ILantavoPresetManager<LantavoColorProfile>>();
                colorProfileManager.DisposeIfDisposable();
                var emailDriverManager = this._kernel.Get<ILantavoPresetManager<LantavoEmailPrintPreset>>();
                emailDriverManager.DisposeIfDisposable();
                var hotfolderManager = this._kernel.Get<ILantavoPresetManager<LantavoHotFolderPreset>>();
                hotfolderManager.DisposeIfDisposable();
                var accountingLogManager = this._kernel.Get<ILantavoAccountingLogManager>();
                accountingLogManager.DisposeIfDisposable();
                var scannerManager = this._kernel.Get<ILantavoScannerManager>();
                scannerManager.DisposeIfDisposable();
                var softwareUpdateManager = this._kernel.Get<ILantavoSoftwareUpdateManager>();
                softwareUpdateManager.DisposeIfDisposable();
                var mailboxManager = this._kernel.Get<IMidaNorManager>();
                mailboxManager.DisposeIfDisposable();
                var notificationManager = this._kernel.Get<ILantavoNotificationManager>();
                notificationManager.DisposeIfDisposable();
                var templateManager = this._kernel.Get<ILantavoTemplateManager>();
                templateManager.DisposeIfDisposable();
                var scalingPlacementsPresetManager = this._kernel.Get<ILantavoPresetManager<LantavoScalingPlacementPreset>>();
                scalingPlacementsPresetManager.DisposeIfDisposable();
                var fileOutputFormatManager = this._kernel.Get<ILantavoPresetManager<LantavoFileFormatOutputPreset>>();
                fileOutputFormatManager.DisposeIfDisposable();
                var psPresetManager = this._kernel.Get<ILantavoPresetManager<LantavoPsPreset>>();
                psPresetManager.DisposeIfDisposable();
                var hpglPresetManager = this._kernel.Get<ILantavoPresetManager<LantavoHpglPreset>>();
                hpglPresetManager.DisposeIfDisposable();
                var foldingPresetManager = this._kernel.Get<ILantavoPresetManager<LantavoFoldingPreset>>();
                foldingPresetManager.DisposeIfDisposable();
                var imageManager = this._kernel.Get<ILantavoPresetManager<LantavoImageEntry>>();
                imageManager.DisposeIfDisposable();
                var fontManager = this._kernel.Get<ILantavoPresetManager<LantavoFontEntry>>();
                fontManager.DisposeIfDisposable();
                var stampPresetManager = this._kernel.Get<ILantavoStampPresetManager>();
                stampPresetManager.DisposeIfDisposable();
                var scanQualityPresetManager = this._kernel.Get<ILantavoPresetManager<LantavoScanQualityPreset>>();
                scanQualityPresetManager.DisposeIfDisposable();
                var printQualityPresetManager = this._kernel.Get<ILantavoPresetManager<LantavoPrintQualityPreset>>();
                printQualityPresetManager.DisposeIfDisposable();
                var pageSizeManager = this._kernel.Get<ILantavoPageSizeManager>();
                pageSizeManager.DisposeIfDisposable();
                var previewManager = this._kernel.Get<ILantavoPreviewManager>();
                previewManager.DisposeIfDisposable();
                var scanJobManager = this._kernel.Get<ILantavoScanJobManager>();
                scanJobManager.DisposeIfDisposable();
                var engineJobManager = this._kernel.Get<ILantavoEngineJobManager>();
                engineJobManager.DisposeIfDisposable();
                var userAccountingManager = this._kernel.Get<ILantavoUserAccountingManager>();
                userAccountingManager.DisposeIfDisposable();
                var jobManager = this._kernel.Get<ILantavoJobManager>();
                jobManager.DisposeIfDisposable();
                var filePoolManager = this._kernel.Get<ILantavoFilePoolManager>();
                filePoolManager.DisposeIfDisposable();
                var mediaManager = this._kernel.Get<ILantavoMediaManager>();
                mediaManager.DisposeIfDisposable();
                var tagManager = this._kernel.Get<ILantavoTagManager>();
                tagManager.DisposeIfDisposable();
                var targetManager = this._kernel.Get<ILantavoTargetManager>();
                targetManager.DisposeIfDisposable();
                var sessionManager = this._kernel.Get<ILantavoSessionManager>();
                sessionManager.DisposeIfDisposable();
                var graphicsCoreCommandManager = this._kernel.Get<ILantavoGraphicsCoreCommandManager>();
                graphicsCoreCommandManager.DisposeIfDisposable();
                var technicalLabelPresetManager = this._kernel.Get<ILantavoPresetManager<LantavoTechnicalLabelPreset>>();
                technicalLabelPresetManager.DisposeIfDisposable();
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e);
            }
        }
        #endregion #region Public methods

        #region Dispose support methods

        /// <summary>
        /// Represents the actual Dispose functionality.
        /// </summary>
        /// <param name="disposing">Has to be set to <c>true</c>, if called by <see cref="Dispose()"/></param>
        private void Dispose(bool disposing)
        {
            // _disposed makes repeated calls do nothing once a call has completed.
            if (!this._disposed)
            {
                if (disposing)
                {
                    // Has to be called first for security reasons
                    try
                    {
                        if (this._serviceHost != null)
                        {
                            // The Faulted handler is detached before closing, so a fault during
                            // close is not traced as a runtime fault.
                            this._serviceHost.Faulted -= this.ServiceHost_Faulted;
                            this._serviceHost.Close();
                        }
                        this._serverModule?.Dispose();
                        this._kernel?.Dispose();
                        this._serviceCertificate?.Dispose();
                    }
                    catch (CommunicationException)
                    {
                        if (this._serviceHost != null)
                        {
                            this._serviceHost.Abort();
                        }
                    }
                    catch (TimeoutException)
                    {
                        if (this._serviceHost != null)
                        {
                            this._serviceHost.Abort();
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        if (this._serviceHost != null)
                        {
                            this._serviceHost.Abort();
                        }
                    }
                    catch (Exception)
                    {
                        if (this._serviceHost != null)
                        {
                            this._serviceHost.Abort();
                        }
                        // Unexpected exceptions abort the host and are rethrown; _disposed then
                        // stays false, so a later Dispose call tries again.
                        throw;
                    }

                    this._serviceHost = null;
                }

                // Set whether or not disposing is true, which marks the object as disposed for
                // SignTheClickOnceManifest.
                this._disposed = true;
            }
        }

        /// <summary>
        /// Disposes the object and its used resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion #region Dispose support methods
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Serialization;
using System.Security.Policy;
using De.DorraRo;
using De.DalnoVel;
using De.DorraRo.Model;
using De.Lantavo.OfflineServer;
using De.Lantavo.Server;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Helps managing the offline server inside an appdomain for the client.
    /// </summary>
    public class LantavoClientOfflineServerManager : ILantavoClientOfflineServerManager
    {
        /// <summary>
        /// File name to which <see cref="ILantavoClientConnectionSettingReadOnly"/> are saved for the case we are working offline.
        /// </summary>
        private const string _ConnectionSettingForWorkingOfflineFileName = @"ConnectionSettingForWorkingOffline.xml";

        /// <summary>
        /// The name of the offline server configuration file.
        /// </summary>
        private const string _OfflineServerConfigFileName = "ElroNex-ConfigurationFile.config";

        /// <summary>
        /// The name appendage passed to the offline server when it shares the client's configuration file.
        /// </summary>
        private const string _OfflineServerNameAppendage = "OfflineServer";

        /// <summary>
        /// Identifies the assembly that holds <see cref="ElroNexMarshal"/>.
        /// </summary>
        private const string _OfflineServerMarshalAssemblyName = "ElroNex";

        /// <summary>
        /// Identifies the full name of the type <see cref="ElroNexMarshal"/>.
        /// </summary>
        private const string _OfflineServerMarshalTypeFullName = "De.Lantavo.OfflineServer.ElroNexMarshal";

        /// <summary>
        /// Identifies the full name of the <see cref="ElroNexMarshal"/> assembly.
        /// </summary>
        private static readonly string _OfflineServerMarshalAssemblyFullName = typeof(ElroNexMarshal).Assembly.FullName;

        /// <summary>
        /// Name of <see cref="_offlineServerAppDomain"/>.
        /// </summary>
        private readonly string _offlineServerAppDomainFriendlyName;

        /// <summary>
        /// Security settings for <see cref="_offlineServerAppDomain"/> which don't require any special permission sets.
        /// </summary>
        private readonly Evidence _offlineServerEvidence;

        /// <summary>
        /// Setup information for <see cref="_offlineServerAppDomain"/>.
        /// </summary>
        private readonly AppDomainSetup _offlineServerAppDomainSetup;

        /// <summary>
        /// Synchronizes the marshal thread.
        /// </summary>
        private readonly object _syncLockMarshal = new object();

        /// <summary>
        /// The encapsulation of a <see cref="AppDomain"/> and required objects.
        /// </summary>
        private ElroNexAppDomainWithMarshal _offlineServerAppDomainWithMarshal;

        /// <summary>
        /// Synchronizes the initialization of the static data.
        /// </summary>
        private readonly object _syncLockData = new object();

        /// <summary>
        /// Carries the static data of the offline server.
        /// </summary>
        private readonly ILantavoServerStaticData _offlineServerStaticData;

        /// <summary>
        /// Signals the initialization of <see cref="_offlineServerStaticData"/>.
        /// </summary>
        private bool _offlineServerStaticDataInitialized;
        #region Properties

        /// <summary>
        /// Gets a value that indicates if the offline server is running.
        /// </summary>
        public bool IsOfflineServerRunning
        {
            // The read is taken under the same lock as start and stop, so it reflects a completed
            // transition.
            get { lock (_syncLockMarshal) { return _offlineServerAppDomainWithMarshal != null; } }
        }
        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoClientOfflineServerManager"/> class.
        /// </summary>
        public LantavoClientOfflineServerManager()
            : this(string.Empty)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoClientOfflineServerManager"/> class.
        /// </summary>
        public LantavoClientOfflineServerManager(string configFile)
        {
            // Resolves the configuration file for the server domain. A non-empty argument is used
            // as given. An empty string first looks for the offline server's own configuration
            // file in the client's base directory. Null skips that lookup. In both of the last two
            // cases, the client's own configuration file is used when nothing else is found.
            string offlineServerAppDomainConfigurationFile = configFile;
            if (string.IsNullOrEmpty(configFile))
            {
                // Only the empty string gets the side-by-side lookup, so passing null goes
                // straight to the client's configuration file.
                if (configFile == string.Empty)
                {
                    offlineServerAppDomainConfigurationFile = AppDomain.CurrentDomain.BaseDirectory + _OfflineServerConfigFileName;
                    if (!File.Exists(offlineServerAppDomainConfigurationFile))
                    {
                        // A missing file is reset to null so that the fallback below takes over.
                        offlineServerAppDomainConfigurationFile = null;
                    }
                }
                offlineServerAppDomainConfigurationFile = string.IsNullOrEmpty(offlineServerAppDomainConfigurationFile) ? AppDomain.CurrentDomain.SetupInformation.ConfigurationFile : offlineServerAppDomainConfigurationFile;
            }
            _offlineServerAppDomainFriendlyName = AppDomain.CurrentDomain.FriendlyName + " - OfflineServer";
            _offlineServerEvidence = null;
            _offlineServerAppDomainSetup = new AppDomainSetup
            {
                ApplicationName = AppDomain.CurrentDomain.SetupInformation.ApplicationName,
                ApplicationBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase,
                ConfigurationFile = offlineServerAppDomainConfigurationFile
            };
            // This is a short-lived domain used only to read the static data; it is unloaded right
            // away. The server itself later runs in a separate domain created by
            // StartOfflineServer.
            var serverAppDomainWithMarshal = new ElroNexAppDomainWithMarshal(_offlineServerAppDomainFriendlyName + " - GetStaticData", _offlineServerEvidence, _offlineServerAppDomainSetup);
            // The static data is read once per manager instance and kept for its lifetime. All
            // later path lookups depend on it.
            _offlineServerStaticData = serverAppDomainWithMarshal.Marshal.GetStaticData(true);
            serverAppDomainWithMarshal.Cleanup();
            var message = new List<string> { "offline server static data:" };
            // The static data may be null, so the trace falls back to "none".
            message.AddRange(_offlineServerStaticData?.InfoLines ?? new [] { "none" });
            LantavoTracer.TraceInfo(message.ToArray());
            // The server starts out not running, and its folders are created lazily on first use.
            _offlineServerAppDomainWithMarshal = null;
            _offlineServerStaticDataInitialized = false;
        }

        #endregion

        #region ILantavoClientOfflineServerManager implementation

        /// <summary>
        /// Starts the offline server.
        /// </summary>
        public void StartOfflineServer(LantavoServerType serverType)
        {
            // The server type is checked before taking the lock, so an invalid type throws without
            // touching the domain state.
            if (!LantavoNewToolsPortable.IsOffline(serverType))
            {
                throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("The server type {0} doesn't belong to an offline server.", serverType), "serverType");
            }
            lock (_syncLockMarshal)
            {
                // A second start while the server is running does nothing, so repeated calls are
                // harmless.
                if (_offlineServerAppDomainWithMarshal == null)
                {
                    LantavoTracer.TraceInfo("StartOfflineServer: Enter; ServerType={0}.", serverType);

                    var appDomainWithMarshal = new ElroNexAppDomainWithMarshal(_offlineServerAppDomainFriendlyName, _offlineServerEvidence, _offlineServerAppDomainSetup);
                    // The log postfix is set only when the server shares the client's
                    // configuration file, which keeps the server's log name distinct from the
                    // client's. With a separate configuration file it stays null.
                    var logNamePostfix = _offlineServerAppDomainSetup.ConfigurationFile == AppDomain.CurrentDomain.SetupInformation.ConfigurationFile ? _OfflineServerNameAppendage : null;
                    try
                    {
                        appDomainWithMarshal.Marshal.StartOfflineServer(serverType, logNamePostfix);
                    }
                    catch
                    {
                        appDomainWithMarshal.Cleanup();
                        throw;
                    }
                    _offlineServerAppDomainWithMarshal = appDomainWithMarshal;

                    LantavoTracer.TraceInfo("StartOfflineServer: Leave.");
                }
                else
                {
                    LantavoTracer.TraceDebug("StartOfflineServer: Skip.");
                }
            }
        }

        /// <summary>
        /// Stops the offline server.
        /// </summary>
        public void StopOfflineServer()
        {
            lock (_syncLockMarshal)
            {
                // Stopping an already stopped server does nothing.
                if (_offlineServerAppDomainWithMarshal != null)
                {
                    LantavoTracer.TraceInfo("StopOfflineServer: Enter.");

                    // The server is stopped inside its domain before that domain is unloaded.
                    _offlineServerAppDomainWithMarshal.Marshal.StopOfflineServer();
                    _offlineServerAppDomainWithMarshal.Cleanup();
                    // The field is cleared only after Cleanup returns. If unloading throws, the
                    // manager still reports the server as running.
                    _offlineServerAppDomainWithMarshal = null;

                    LantavoTracer.TraceInfo("StopOfflineServer: Leave.");
                }
                else
                {
                    LantavoTracer.TraceDebug("StopOfflineServer: Skip.");
                }
            }
        }

        /// <summary>
        /// Reads the connection setting used when the client is working offline.
        /// </summary>
        /// <returns>The read <see cref="ILantavoClientConnectionSettingReadOnly"/> is returned.</returns>
        public ILantavoClientConnectionSettingReadOnly ReadConnectionSettingForWorkingOffline()
        {
            // Returns null when the file is missing or fails to deserialize. Only
            // SerializationException is caught; other exceptions propagate.
            LantavoClientConnectionSetting connectionSetting = null;
            EnsureInitializedOfflineServerStaticData();
            var path = Path.Combine(_offlineServerStaticData.DatabaseDirectory, _ConnectionSettingForWorkingOfflineFileName);
            if (File.Exists(path))
            {
                try
                {
                    connectionSetting = LantavoXmlManager.DeserializeFrom<LantavoClientConnectionSetting>(path);
                    LantavoTracer.TraceInfo("Reading XML file '{0}' succeeded with result {1}.", path, connectionSetting?.DisplayName ?? "null");
                }
                catch (SerializationException e)
                {
                    LantavoTracer.TraceError("Reading XML file '{0}' failed with exception: {1}", path, e.MessageAndType());
                }
            }
            else
            {
                LantavoTracer.TraceWarning("Reading XML file '{0}' failed because file doesn't exist.", path);
            }
            return connectionSetting;
        }

        /// <summary>
        /// Writes the <see cref="LantavoClientConnectionSetting"/> used when the client is working offline.
        /// </summary>
        /// <param name="connectionSetting">The <see cref="ILantavoClientConnectionSettingReadOnly"/> to write.</param>
        /// <returns><c>True</c> is returned if <paramref name="connectionSetting"/> is serializable, otherwise <c>false</c> is returned.</returns>
        public bool WriteConnectionSettingForWorkingOffline(ILantavoClientConnectionSettingReadOnly connectionSetting)
        {
            // If the cast fails, null is passed to the serializer and the failure is only traced.
            var item = connectionSetting as LantavoClientConnectionSetting;
            if (item == null && connectionSetting != null)
            {
                LantavoTracer.TraceThisCannotHappen("Cast to {0} failed for {1}.", nameof(LantavoClientConnectionSetting), connectionSetting.DisplayName);
            }
            EnsureInitializedOfflineServerStaticData();
            var path = Path.Combine(_offlineServerStaticData.DatabaseDirectory, _ConnectionSettingForWorkingOfflineFileName);
            // Recreates the database directory in case it was removed after initialization.
            if (!Directory.Exists(_offlineServerStaticData.DatabaseDirectory))
            {
                LantavoNewTools.CheckOrCreateDirectory(_offlineServerStaticData.DatabaseDirectory);
            }
            try
            {
                // Only SerializationException maps to a false result; other IO errors propagate to
                // the caller.
                LantavoXmlManager.SerializeInto(path, item);
                LantavoTracer.TraceInfo("Writing XML file '{0}' for {1} succeeded.", path, connectionSetting?.DisplayName ?? "null");
                return true;
            }
            catch (SerializationException e)
            {
                LantavoTracer.TraceError("Writing XML file '{0}' for {1} failed with exception: {2}", path, connectionSetting?.DisplayName ?? "null", e.MessageAndType());
                return false;
            }
        }

        /// <summary>
        /// Copies the specified file to editor's image directory.
        /// </summary>
        /// <param name="sourcePath">The file path to be copied
        ///     to the directory specified by <paramref name="tagType"/>.</param>
        /// <param name="tagType">Specifies the image directory where to copy.
        ///     See documentation for allowed settings.</param>
        /// <param name="overwrite"><c>True</c> if any existing file with same name should be
        ///     overwritten. Otherwise <c>false</c>.</param>
        /// <returns><c>True</c> if file was copied successfully, otherwise <c>false</c>.</returns>
        public bool CopyImageFile(string sourcePath, LantavoTagType tagType, bool overwrite)
        {
            EnsureInitializedOfflineServerStaticData();
            // Tag types other than System and User leave the directory null and are rejected.
            string directory = null;
            switch (tagType)
            {
                case LantavoTagType.System:
                    directory = _offlineServerStaticData.SystemImagesDirectory;
                    break;
                case LantavoTagType.User:
                    directory = _offlineServerStaticData.UserImagesDirectory;
                    break;
            }
            if (directory == null)
            {
                LantavoTracer.TraceError("Invalid type {0} for file '{1}'.", tagType, sourcePath);
                return false;
            }
            // This placeholder path is used in the error trace if building the real path throws.
            var destFile = Path.Combine(directory, string.Empty) + "<filename>";
            try
            {
                destFile = Path.Combine(directory, Path.GetFileName(sourcePath));
                // Copying a file onto itself is skipped but still reported as success. The
                // comparison is ordinal and case-sensitive.
                if (!string.Equals(sourcePath, destFile))
                {
                    File.Copy(sourcePath, destFile, overwrite);
                }
                LantavoTracer.TraceInfo("Copying file {0} overwrite form '{1}' to '{2}' succeeded.", overwrite ? "with" : "without", sourcePath, destFile);
                return true;
            }
            catch (Exception e)
            {
                LantavoTracer.TraceError("Copying file {0} overwrite form '{1}' to '{2}' failed with exception: {3}", overwrite ? "with" : "without", sourcePath, destFile, e.MessageAndType());
                return false;
            }
        }

        /// <summary>
        /// Writes an XML file, for types that don't implement the <see cref="IEnumerable{T}"/> interface.
        /// </summary>
        /// <typeparam name="T">Any type <c>T</c>.</typeparam>
        /// <param name="item">The <typeparamref name="T"/> object to serialize.</param>
        /// <returns><c>True</c> if file was written successfully, otherwise <c>false</c>.</returns>
        public bool WriteXmlFile<T>(T item)
        {
            // Types are matched by simple name only. Any type other than LantavoUserAccountingSetting
            // is reported as written without writing anything.
            if (typeof(T).Name != nameof(LantavoUserAccountingSetting))
            {
                LantavoTracer.TraceDebug("{0}: writing XML file not required.", typeof(T).Name);
                return true;
            }
            EnsureInitializedOfflineServerStaticData();
            bool success;
            string presetFileBaseName;
            // The preset name is looked up under the manager data type, not the setting type. A
            // missing or null entry is a failure.
            if (_offlineServerStaticData.PresetFileBaseNames.TryGetValue(nameof(LantavoUserAccountingManagerData), out presetFileBaseName) && presetFileBaseName != null)
            {
                // The setting is merged into a fresh manager data object, so the file holds only
                // this one setting.
                var server = new LantavoUserAccountingManagerData();
                server.MergeSetting(item as LantavoUserAccountingSetting);
                success = WriteXmlFile(_offlineServerStaticData.DatabaseDirectory, presetFileBaseName, true, server);
            }
            else
            {
                success = false;
                LantavoTracer.TraceError("{0}: writing XML file failed because corresponding static server data wasn't found.", typeof(T).Name);
            }
            return success;
        }

        /// <summary>
        /// Writes an XML file, for types that implement the <see cref="IEnumerable{T}"/> interface,
        /// e.g. <see cref="List{T}"/>.
        /// </summary>
        /// <typeparam name="T">Any type <c>T</c>.</typeparam>
        /// <param name="items">The <see cref="IEnumerable{T}"/> to serialize.</param>
        /// <returns><c>True</c> if file was written successfully, otherwise <c>false</c>.</returns>
        public bool WriteXmlFile<T>(IEnumerable<T> items)
        {
            // Only job templates are persisted. All other element types return true without
            // writing.
            if (typeof(T).Name != nameof(LantavoJobTemplate))
            {
                LantavoTracer.TraceDebug("{0}: writing XML file not required.", typeof(T).Name);
                return true;
            }
            EnsureInitializedOfflineServerStaticData();
            bool success;
            string presetFileBaseName;
            if (_offlineServerStaticData.PresetFileBaseNames.TryGetValue(nameof(LantavoJobTemplate), out presetFileBaseName) && presetFileBaseName != null)
            {
                // Null entries are dropped. A null sequence becomes a null list, and its count is
                // traced as empty.
                success = WriteXmlFile(_offlineServerStaticData.DatabaseDirectory, presetFileBaseName, true, items?.Where(x => x != null).ToList());
            }
            else
            {
                success = false;
                LantavoTracer.TraceError("{0}: writing XML file failed because corresponding static server data wasn't found.", typeof(T).Name);
            }
            return success;
        }

        /// <summary>
        /// Writes xml files for system and user klasse and id, for types that implement the
        /// <see cref="IEnumerable{ILantavoListEntry}"/> interface, e.g. <see cref="List{ILantavoListEntry}"/>.
        /// </summary>
        /// <typeparam name="T">Any type <c>T</c> that implements <see cref="ILantavoListEntry"/>.</typeparam>
        /// <param name="items">The <see cref="IEnumerable{T}"/> to serialize.</param>
        /// <returns><c>True</c> if file was written successfully, otherwise <c>false</c>.</returns>
        public bool WriteXmlFiles<T>(IEnumerable<T> items) where T : ILantavoListEntry
        {
            EnsureInitializedOfflineServerStaticData();
            bool success;
            string presetFileBaseName;
            if (_offlineServerStaticData.PresetFileBaseNames.TryGetValue(typeof(T).Name, out presetFileBaseName) && presetFileBaseName != null)
            {
                // Entries are split by classification. Entries with any other classification are
                // not written to either file.
                var systemItems = items?.Where(x => x != null && x.Classification == LantavoClassificationType.System).ToList();
                var userItems = items?.Where(x => x != null && x.Classification == LantavoClassificationType.User).ToList();
                // File names are built as prefix plus base name; for example, SystemFileNamePrefix
                // + presetFileBaseName.
                var resultSystem = WriteXmlAndIdActiveFiles(_offlineServerStaticData.SystemFileNamePrefix + presetFileBaseName, _offlineServerStaticData.SystemFileEnabled, systemItems);
                // Both halves are always written, even when the system half fails, and the results
                // are combined afterwards.
                var resultUser = WriteXmlAndIdActiveFiles(_offlineServerStaticData.UserFileNamePrefix + presetFileBaseName, _offlineServerStaticData.UserFileEnabled, userItems);
                success = resultSystem && resultUser;
            }
            else
            {
                success = false;
                LantavoTracer.TraceError("{0}: writing XML files failed because corresponding static server data wasn't found.", typeof(T).Name);
            }
            return success;
        }

        /// <summary>
        /// Writes CSV file, for types that implement <see cref="IEnumerable{LantavoAccountingItem}"/>
        /// interface, e.g. <see cref="List{LantavoAccountingItem}"/>.
        /// </summary>
        /// <typeparam name="T">Any type <c>T</c>.</typeparam>
        /// <param name="fileNameSuffix">File name suffix including the extension.</param>
        /// <param name="items">The <see cref="IEnumerable{T}"/> to serialize.</param>
        /// <returns><c>True</c> if file was written successfully, otherwise <c>false</c>.</returns>
        public bool WriteCsvFile<T>(string fileNameSuffix, IEnumerable<T> items)
        {
            if (typeof(T).Name != nameof(LantavoAccountingItem))
            {
                LantavoTracer.TraceDebug("{0}: writing CSV file not required.", typeof(T).Name);
                return true;
            }
            EnsureInitializedOfflineServerStaticData();
            bool success;
            string presetFileBaseName;
            if (_offlineServerStaticData.PresetFileBaseNames.TryGetValue(typeof(LantavoAccountingItem).Name, out presetFileBaseName) && presetFileBaseName != null)
            {
                // The path is formed from the database directory, the base name and the suffix,
                // which includes the extension. If the cast fails, null items are passed to the
                // exporter.
                success = LantavoImportExportTools.TryExportToCsv(LantavoImportExportTools.Combine(_offlineServerStaticData.DatabaseDirectory, presetFileBaseName, fileNameSuffix),
                    items as IEnumerable<LantavoAccountingItem>, out _, null, LantavoImportExportTools.ConvertAccountingItemToLine);
            }
            else
            {
                success = false;
                LantavoTracer.TraceError("{0}: writing CSV file failed because corresponding static server data wasn't found.", typeof(T).Name);
            }
            return success;
        }

        /// <summary>
        /// Writes the xml file as well as the corresponding active id xml file for system and user
        /// accounting setting, project setting and orifice plate style.
        /// </summary>
        /// <typeparam name="T">Any type <c>T</c> that implements <see cref="ILantavoListEntry"/>.</typeparam>
        /// <param name="xmlFileName">The xml file name.</param>
        /// <param name="enableWrite">A <paramref name="enableWrite"/> that enables file
        ///     writing operation.</param>
        /// <param name="list">An <see cref="IEnumerable{T}"/> list of type <typeparamref name="T"/>.</param>
        /// <returns><c>True</c> if both of the two files were written successfully, otherwise
        ///     <c>false</c>.</returns>
        private bool WriteXmlAndIdActiveFiles<T>(string xmlFileName, bool enableWrite, List<T> list) where T : ILantavoListEntry
        {
            // The activation file name is the activation prefix placed before the full name, for
            // example ActivationFileNamePrefix + SystemFileNamePrefix + base.
            var activationXmlFileName = _offlineServerStaticData.ActivationFileNamePrefix + xmlFileName;
            var idActiveList = list?.Select(LantavoHelperIdActive.FromListEntry).ToList();
            // When writing is disabled, the list file is skipped and counted as success.
            var successWriteXmlFile = WriteXmlFile(_offlineServerStaticData.DatabaseDirectory, xmlFileName, enableWrite, list);
            // The active-id file is written regardless of enableWrite, so activation state is kept
            // even when the list file is not.
            var successWriteIdActiveFile = WriteXmlFile(_offlineServerStaticData.DatabaseDirectory, activationXmlFileName, true, idActiveList);
            return successWriteXmlFile && successWriteIdActiveFile;
        }

        /// <summary>
        /// Writes an XML file.
        /// </summary>
        /// <typeparam name="T">Any type <c>T</c>.</typeparam>
        /// <param name="xmlFileDirectory">The directory in which to write
        ///     <paramref name="list"/>.</param>
        /// <param name="xmlFileName">The file name.</param>
        /// <param name="enableWrite">A <paramref name="enableWrite"/> that enables file
        ///     writing operation.</param>
        /// <param name="list">An <see cref="IEnumerable{T}"/> list of type <typeparamref name="T"/>.</param>
        /// <returns><c>True</c> if file was written successfully, otherwise <c>false</c>.</returns>
        private bool WriteXmlFile<T>(string xmlFileDirectory, string xmlFileName, bool enableWrite, List<T> list)
        {
            // A disabled write counts as success so that callers combining results are not failed
            // by it.
            var success = true;
            if (enableWrite)
            {
                var xmlFilePath = LantavoHelperListXml<T>.GetXmlFilePath(xmlFileDirectory, xmlFileName);
                var xmlHeader = LantavoHelperListXml<T>.GetXmlHeader(xmlFileName, _offlineServerStaticData.PresetsFileVersion);
                success = LantavoHelperListXml<T>.WriteXmlFile(xmlFilePath, xmlHeader, list);
            }
            // The status word is "skipped" when writing is disabled, otherwise "succeeded" or
            // "failed". A null list traces an empty count.
            var message = LantavoTracer.Format("{0}: {1} writing XML file '{2}' (count={3}).", typeof(T).Name, enableWrite ? success ? "succeeded" : "failed" : "skipped", xmlFileName, list?.Count);
            if (success)
            {
                LantavoTracer.TraceInfo(message);
            }
            else
            {
                LantavoTracer.TraceError(message);
            }
            return success;
        }

        /// <summary>
        /// Writes an XML file.
        /// </summary>
        /// <typeparam name="T">Any type <c>T</c>.</typeparam>
        /// <param name="xmlFileDirectory">The directory in which to write
        ///     <paramref name="item"/>.</param>
        /// <param name="xmlFileName">The file name.</param>
        /// <param name="enableWrite">A <paramref name="enableWrite"/> that enables file
        ///     writing operation.</param>
        /// <param name="item">An object of type <typeparamref name="T"/>.</param>
        /// <returns><c>True</c> if file was written successfully, otherwise <c>false</c>.</returns>
        private bool WriteXmlFile<T>(string xmlFileDirectory, string xmlFileName, bool enableWrite, T item)
        {
            var success = true;
            if (enableWrite)
            {
                var xmlFilePath = Path.Combine(xmlFileDirectory, xmlFileName);
                try
                {
                    LantavoXmlManager.SerializeInto(xmlFilePath, item);
                    // Only SerializationException is caught; other exceptions escape to the
                    // caller.
                    success = true;
                }
                catch (SerializationException e)
                {
                    LantavoTracer.TraceExceptionMessageAndType(e);
                    success = false;
                }
            }
            var message = LantavoTracer.Format("{0}: {1} writing XML file '{2}'.", typeof(T).Name, enableWrite ? success ? "succeeded" : "failed" : "skipped", xmlFileName);
            if (success)
            {
                LantavoTracer.TraceInfo(message);
            }
            else
            {
                LantavoTracer.TraceError(message);
            }
            return success;
        }

        /// <summary>
        /// Ensures that offline server has been initialized.
        /// Synchronized.
        /// </summary>
        private void EnsureInitializedOfflineServerStaticData()
        {
            // Double-Checked-Locking: https://en.wikipedia.org/wiki/Double-checked_locking.
            if (!_offlineServerStaticDataInitialized)
            {
                lock (_syncLockData)
                {
                    // This second check under the lock keeps the folders from being created twice
                    // by concurrent first callers.
                    if (!_offlineServerStaticDataInitialized)
                    {
                        LantavoTracer.TraceInfo("EnsureInitializedOfflineData: Enter.");

                        // All four folders must exist before any read, write or copy uses them.
                        LantavoNewTools.CheckOrCreateDirectory(_offlineServerStaticData.DatabaseDirectory);
                        LantavoNewTools.CheckOrCreateDirectory(_offlineServerStaticData.ResourceDirectory);
                        LantavoNewTools.CheckOrCreateDirectory(_offlineServerStaticData.SystemImagesDirectory);
                        LantavoNewTools.CheckOrCreateDirectory(_offlineServerStaticData.UserImagesDirectory);
                        // The flag is set only after every directory call returns. If one throws,
                        // the next call retries the whole set.
                        _offlineServerStaticDataInitialized = true;

                        LantavoTracer.TraceInfo("EnsureInitializedOfflineData: Leave.");
                    }
                }
            }
        }

        #endregion

        #region Private type ElroNexAppDomainWithMarshal

        /// <summary>
        /// The encapsulation of a <see cref="AppDomain"/> and required objects.
        /// </summary>
        private class ElroNexAppDomainWithMarshal
        {
            /// <summary>
            /// <see cref="AppDomain"/> that holds the offline server marshal.
            /// </summary>
            private AppDomain _appDomain;

            /// <summary>
            /// Reference to the offline server marshal.
            /// </summary>
            private IElroNexMarshal _marshal;

            /// <summary>
            /// Holds the marshal as <see cref="MarshalByRefObject"/>.
            /// </summary>
            private MarshalByRefObject _marshalByRefObject;

            /// <summary>
            /// Does the tedious job of overriding the sponsoring process for our marshal.
            /// </summary>
            private ClientSponsor _sponsor;

            #region Construction
            #region Properties

            public AppDomain AppDomain
            {
                get { return _appDomain; }
            }

            public IElroNexMarshal Marshal
            {
                get { return _marshal; }
            }
            #endregion

            /// <summary>
            /// Creates the app domain <see cref="_appDomain"/> and embedds <see cref="_marshal"/>.
            /// </summary>
            /// <param name="friendlyName">The app domain's friendly name.</param>
            /// <param name="securityInfo">Information about the security grants for the new
            ///     app domain.</param>
            /// <param name="setupInfo">Setup information for the application domain to create.</param>
            public ElroNexAppDomainWithMarshal(string friendlyName, Evidence securityInfo, AppDomainSetup setupInfo)
            {
                if (friendlyName == null) { throw new ArgumentNullException("friendlyName"); }
                // Null evidence gives the new domain the default security of the creating domain.
                _appDomain = AppDomain.CreateDomain(friendlyName, securityInfo, setupInfo);
                LantavoTracer.TraceInfo("AppDomain '{0}' created with configuration file '{1}'.", _appDomain.FriendlyName, _appDomain.SetupInformation.ConfigurationFile);

                // The marshal assembly is loaded by name inside the new domain and resolved from
                // its ApplicationBase, so it must sit beside the client.
                var thakeboxMarshalObj = _appDomain.CreateInstanceAndUnwrap(_OfflineServerMarshalAssemblyName, _OfflineServerMarshalTypeFullName);
                // The same proxy is kept under both types: one for lease sponsorship and one for
                // calls.
                _marshalByRefObject = (MarshalByRefObject)thakeboxMarshalObj;
                _marshal = (IElroNexMarshal)thakeboxMarshalObj;
                LantavoTracer.TraceInfo("IElroNexMarshal created.");

                // The sponsor renews the remote object's lease so that the proxy does not expire
                // while the server runs.
                _sponsor = new ClientSponsor();
                _sponsor.Register(_marshalByRefObject);
            }

            #endregion
            #region Operations

            /// <summary>
            /// This method does the dirty work of cleaning up an app domain properly.
            /// </summary>
            public void Cleanup()
            {
                // Unregister the sponsor...
                _sponsor.Unregister(_marshalByRefObject);
                // The sponsor is unregistered and closed before unloading, so it stops renewing a
                // lease in a domain that is going away.
                _sponsor.Close();

                var appDomainFriendlyName = _appDomain.FriendlyName;
                const int OuterRetries = 5;
                // Unloading is tried up to 5 times. A garbage collection runs between attempts,
                // and the last failure is rethrown.
                for (var outerRetry = 1; outerRetry <= OuterRetries; outerRetry++)
                {
                    try
                    {
                        AppDomain.Unload(_appDomain);
                        LantavoTracer.TraceInfo("Unloading AppDomain '{0}' succeeded (attempt {1} of {2}).", appDomainFriendlyName, outerRetry, OuterRetries);
                    }
                    catch (CannotUnloadAppDomainException e)
                    {
                        if (outerRetry < OuterRetries)
                        {
                            LantavoTracer.TraceWarning("Unloading AppDomain '{0}' failed (attempt {1} of {2}): {3}.", appDomainFriendlyName, outerRetry, OuterRetries, e.MessageAndType());
                            GC.Collect();
                        }
                        else
                        {
                            LantavoTracer.TraceError("Unloading AppDomain '{0}' failed (attempt {1} of {2}): {3}.", appDomainFriendlyName, outerRetry, OuterRetries, e.MessageAndType());
                            throw;
                        }
                        // Skips the break below, so the next attempt follows.
                        continue;
                    }
                    catch (Exception e)
                    {
                        // Any other exception aborts at once without retrying.
                        LantavoTracer.TraceException("Unloading AppDomain '{0}' threw exception (attempt {1} of {2}): {3}.", appDomainFriendlyName, outerRetry, OuterRetries, e.MessageAndType());
                        throw;
                    }
                    // Reached only after a successful unload.
                    break;
                }
                // References are cleared only after a successful unload, so a throw leaves them in
                // place.
                _sponsor = null;
                _marshal = null;
                _appDomain = null;
            }

            #endregion
        }

        #endregion
    }
}

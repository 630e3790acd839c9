/*
 * Manages the server's mailbox modules. At startup it loads factory assemblies named *Module.dll,
 * maps each mailbox type id to the factory that claimed it, and builds one module wrapper per
 * active mailbox preset, keyed by mailbox id. Presets pass through AddUpdatePresetInternal for
 * credential inheritance, unique display names and factory autocompletion before the base list
 * manager stores them. Changes to the system list or to the network settings re-run
 * UpdateMailboxModules, which starts or removes wrappers. Client requests arriving through
 * MailboxRequest are routed by mailbox id to a wrapper, results return to the client through the
 * callback manager, and download and upload completions are re-raised as this manager's own
 * events. Long mailbox operations run in the background under one status lock that marks the
 * mailbox busy while they run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using De.DorraRo;
using De.DorraRo.Exceptions;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.MidaNor;

namespace De.Lantavo.Server
{
	/// <summary>
	/// Implementation of <see cref="IMidaNorManager"/> that manages all mailbox modules.
	/// </summary>
	public class MidaNorManager : LantavoPresetManager<MidaNorInfo>, IMidaNorManager
	{
		#region Fields

		/// <summary> The file transfer manager. </summary>
		private readonly ILantavoFileTransferManager _fileTransferManager;

		/// <summary> The callback manager. </summary>
		private readonly ILantavoCallbackManager _callbackManager;
												   
		/// <summary> Offers access to all available mailbox modules. </summary>
		public IEnumerable<MidaNorType> AvailableMailboxModules {
			// Returns a new list on every read, so callers cannot change _availableMailboxModules
			// through it; AddUpdatePresetInternal reads it to find the type of an incoming preset.
			get { return _availableMailboxModules.ToList(); }
		}

		/// <summary> List of available mailbox modules. </summary>
		private readonly List<MidaNorType> _availableMailboxModules = new List<MidaNorType>();

		/// <summary>
		/// Dictionary: Key = Mailbox Id, Value = mailbox module.
		/// </summary>
		private readonly Dictionary<int, MidaNorModuleWrapper> _mailboxIdToMailboxModule = 
			new Dictionary<int, MidaNorModuleWrapper>();

		/// <summary>
		/// Dictionary: Key = Mailbox TypeId, Value = Mailbox factory.
		/// </summary>
		private readonly Dictionary<int, IMidaNorFactory> _mailboxTypeIdToMailboxFactoryDictionary =
			new Dictionary<int, IMidaNorFactory>();

		/// <summary> Stores oAuth tokens while waiting for mailbox authorization </summary>
		private readonly ConcurrentDictionary<Guid, string> _pendingAuthorizationCodes = new ConcurrentDictionary<Guid, string>();

		/// <summary>
		/// Lock object for the status updates of the mailboxes.
		/// </summary>
		private readonly object _statusLock = new object();

		/// <summary>
		/// Names of the read-only system mailboxes that InitSystemList creates when the server is
		/// not offline; they are also compared with the subfolders of StaticMailboxContent, and a
		/// name found on only one side is traced as an error.
		/// </summary>
		private static readonly string[] STATIC_MAILBOX_NAMES = new[]
																{
																	"Service",
																	"Sample Images",
																	"Photo Sample Images"
																};

		#endregion Fields

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="MidaNorManager"/> class.
		/// </summary>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="fileTransferManager"/> is <c>null</c>.
		/// </exception>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="callbackManager"/> is <c>null</c>.
		/// </exception>
		public MidaNorManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager, 
			ILantavoFileTransferManager fileTransferManager, ILantavoCallbackManager callbackManager) :
			base(LantavoChanges.Mailboxes, "mailboxes.xml", sessionManager, settingManager, false, null, true)
		{
			// Both managers are checked before the event subscriptions below, so a rejected
			// argument leaves no handler attached to the setting objects.
			if (fileTransferManager == null)
			{
				throw new ArgumentNullException("fileTransferManager");
			}

			if (callbackManager == null)
			{
				throw new ArgumentNullException("callbackManager");
			}

			// The file transfer manager is handed to the local file system module and used for
			// download replies and mailbox transfers; the callback manager carries every response
			// and authentication prompt to clients.
			_fileTransferManager = fileTransferManager;
			_callbackManager = callbackManager;

			// Any property change of the history queue settings reapplies the secure shredding
			// flag to the modules that already exist; modules registered later receive it in
			// AddMailboxModuleToDictionary.
			SettingManager.ServerSetting.SystemSetting.HistoryQueueSetting.PropertyChanged += HistoryQueueSetting_PropertyChanged;

			// Without a network setting object the manager still works, but modules are then
			// rebuilt only through Initialize and the SystemUserListChanged handler, never through
			// network changes.
			if (SettingManager.NetworkSetting != null)
			{
				SettingManager.NetworkSetting.MergeChangedProperties += NetworkSetting_MergeChangedProperties;
			}
			else
			{
				LantavoTracer.TraceWarning("Can't register for the MergeChangedProperties event of the " +
					"ILantavoSettingManager.NetworkSetting object, because the object is null.");
			}
		}

		#endregion Constructor

		#region Events

		/// <summary>
		/// An event which signals that the mailbox module has finished a file download.
		/// </summary>
		public event EventHandler<LantavoDownloadFinishedEventArgs> DownloadFinished;

		/// <summary>
		/// Called when the mailbox module has finished a file download.
		/// </summary>
		/// <param name="request">The mailbox request.</param>
		/// <param name="successful">
		/// A value indicating if the download was successful (<c>true</c>) or not (<c>false</c>).
		/// </param>
		[LantavoTraceEntryExit]
		protected virtual void OnDownloadFinished(MidaNorRequest request, bool successful)
		{
			// Fed by MailboxModule_DownloadFinished for every registered wrapper, so subscribers
			// attach to this manager once instead of to each module.
			DownloadFinished.Raise(this, new LantavoDownloadFinishedEventArgs(request, successful));
		}

		/// <summary>
		/// An event which signals that the mailbox module has finished a file upload.
		/// </summary>
		public event EventHandler<LantavoUploadFinishedEventArgs> UploadFinished;

		/// <summary>
		/// Called when the mailbox module has finished a file upload.
		/// </summary>
		/// <param name="request">The mailbox request.</param>
		/// <param name="successful">
		/// A value indicating if the upload was successful (<c>true</c>) or not (<c>false</c>).
		/// </param>
		[LantavoTraceEntryExit]
		protected virtual void OnUploadFinished(MidaNorRequest request, bool successful)
		{
			// Same pattern as downloads, fed by MailboxModule_UploadFinished for every wrapper in
			// _mailboxIdToMailboxModule.
			UploadFinished.Raise(this, new LantavoUploadFinishedEventArgs(request, successful));
		}

		#endregion

		#region Event Handler

		/// <summary>
		/// Handles the PropertyChanged event of the SystemSetting.HistoryQueueSetting object.
		/// </summary>
		/// <param name="sender">
		/// Object that raised the event.
		/// </param>
		/// <param name="e">
		/// Additional event arguments.
		/// </param>
		private void HistoryQueueSetting_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// The new value is read from the settings object rather than from e, and it is applied
			// whatever property changed; exceptions are traced so they do not return to the code
			// that raised the event.
			try
			{
				foreach (var moduleWrapper in _mailboxIdToMailboxModule.Values)
				{
					moduleWrapper.SetUseSecureFileShredding(
						SettingManager.ServerSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding);
				}
			}
			catch (Exception exception)
			{
				LantavoTracer.TraceException(exception);
			}
		}

		/// <summary>
		/// Handles the MergeChangedProperties of the ILantavoNetworkSetting object.
		/// </summary>
		/// <param name="sender">
		/// Object that raised the event.
		/// </param>
		/// <param name="e">
		/// Additional event arguments.
		/// </param>
		private void NetworkSetting_MergeChangedProperties(object sender, EventArgs e)
		{
			try
			{
				// UpdateMailboxModules recomputes the callback addresses on every active preset,
				// but it creates wrappers only for mailboxes that have none yet.
				UpdateMailboxModules();
			}
			catch (Exception exception)
			{
				LantavoTracer.TraceException(exception);
			}
		}

		#endregion Event Handler

		#region Public Methods

		/// <summary>
		/// Updates the <see cref="LantavoListEntryManager{T}.Presets"/> collection.
		/// </summary>
		/// <param name="entries">
		/// %List of new objects for the <see cref="LantavoListEntryManager{T}.Presets"/> collection which are going 
		/// to replace the existing ones.
		/// </param>
		public override void AddUpdatePresets(IEnumerable<MidaNorInfo> entries)
		{
			// Same guards as AddUpdatePreset: the manager must be initialized and not disposed
			// before the write lock is taken.
			if (Disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			if (!Initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(
					DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			// The display-name check in AddUpdatePresetInternal and the base update both run under
			// this one write lock.
			ReaderWriterLock.EnterWriteLock();

			try
			{
				// A null sequence changes nothing. Null items are dropped because
				// AddUpdatePresetInternal returns null for them, so base.AddUpdatePresets only
				// receives completed entries.
				if (entries != null)
				{
					var entryList = new List<MidaNorInfo>();

					foreach (var entry in entries)
					{
						var autoCompletedEntry = AddUpdatePresetInternal(entry);

						if (autoCompletedEntry != null)
						{
							entryList.Add(autoCompletedEntry);
						}
					}

					base.AddUpdatePresets(entryList);
				}
			}
			finally
			{
				ReaderWriterLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Updates the given objects in the <see cref="LantavoListEntryManager{T}.Presets"/> collection. If the entry can
		/// not be found in the list then it will be added to it.
		/// </summary>
		/// <param name="preset">
		/// Entry that will be added or will update an existing one.
		/// </param>
		/// <returns>
		/// The fully initialized user list entry.
		/// </returns>
		public override MidaNorInfo AddUpdatePreset(MidaNorInfo preset)
		{
			if (Disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			if (!Initialized)
			{
				throw new InvalidOperationException(
					LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			ReaderWriterLock.EnterWriteLock();

			try
			{
				// Runs credential inheritance, naming and factory completion first; a null preset
				// yields null and the base is not called.
				var autoCompletedPreset = AddUpdatePresetInternal(preset);
				MidaNorInfo fullyInitializedPreset = null;

				if (autoCompletedPreset != null)
				{
					fullyInitializedPreset = base.AddUpdatePreset(autoCompletedPreset);
				}

				// Returns the object the base stored, which can differ from the argument;
				// CreateAndActivateMailbox continues with this returned object.
				return fullyInitializedPreset;
			}
			finally
			{
				ReaderWriterLock.ExitWriteLock();
			}
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Initializes the system list of mailboxes.
		/// </summary>
		protected override void InitSystemList()
		{
			// Static mailbox content is deployed only when the server type is not offline; in
			// offline mode no folders are copied and no static or Scans mailboxes are created
			// below.
			if (!LantavoNewToolsPortable.IsOffline(SettingManager.ServerType))
			{
				var folderForMailboxCreation = CreateStaticMailboxContentFolder();

				// Except gives the set difference without duplicates, and the result is sorted for
				// stable trace output. For example, folders Service and Extra checked against the
				// three static names give the folder list Extra and the mailbox list Photo Sample
				// Images, Sample Images.
				var unnecessaryFolders = folderForMailboxCreation.Except(STATIC_MAILBOX_NAMES).Distinct().OrderBy(s => s).ToArray();
				var unnecessaryMailboxes = STATIC_MAILBOX_NAMES.Except(folderForMailboxCreation).Distinct().OrderBy(s => s).ToArray();

				// Mismatches are only traced; the static mailboxes are still created even when
				// their folder is missing.
				if (unnecessaryMailboxes.Any())
				{
					LantavoTracer.TraceError("mailboxes without folders: {0}.", string.Join(", ", unnecessaryMailboxes));
				}

				if (unnecessaryFolders.Any())
				{
					LantavoTracer.TraceError("folders without mailboxes: {0}.", string.Join(", ", unnecessaryFolders));
				}
			}
            
			// A factory that serves several type ids is asked once per id, and an id for which it
			// returns null adds no type.
			foreach (var mailboxFactory in _mailboxTypeIdToMailboxFactoryDictionary)
			{
				var mailboxType = mailboxFactory.Value.MailboxType(mailboxFactory.Key);
				if (mailboxType != null)
				{
					_availableMailboxModules.Add(mailboxType);
				}
			}

			// Sorting by MailboxTypeId gives clients an order that does not depend on the
			// dictionary's enumeration order.
			_availableMailboxModules.Sort((x, y) => x.MailboxTypeId.CompareTo(y.MailboxTypeId));

			if (!LantavoNewToolsPortable.IsOffline(SettingManager.ServerType))
			{
				// The static mailboxes and Scans all use the type whose MailboxTypeId is 1.
				var mailboxType = _availableMailboxModules.FirstOrDefault(x => x.MailboxTypeId == 1);

				foreach (var name in STATIC_MAILBOX_NAMES)
				{
					// Static mailboxes are Preset entries that are neither writable nor cleanable,
					// which makes EmptyMailbox skip them.
					var mailbox = CreateMailboxInfo(mailboxType, name, LantavoTagType.Preset);
					mailbox.CanBeWritten = false;
					mailbox.CanBeCleaned = false;
					SystemUserList.AddListEntry(mailbox);
				}

				// Scans is added like the static mailboxes but stays writable and cleanable.
				var defaultScanBox = CreateMailboxInfo(mailboxType, "Scans", LantavoTagType.Preset);
				SystemUserList.AddListEntry(defaultScanBox);
			}

			// The local file system mailbox is built directly, without a factory, and its id is
			// set explicitly so that requests can address it by that id.
			var mailboxInfo = new MidaNorInfo(-1,
				"Local File System", true, MidaNorGroup.Service, string.Empty);
			mailboxInfo.Id = 5;

			var localFileSystem = new LantavoServerFileSystemModule(mailboxInfo, null, _fileTransferManager);

			MidaNorModuleWrapper localFileSystemModuleWrapper = null;

			try
			{
				// The two callbacks match those in CreateMailboxModule: the first asks the client
				// to authenticate through the callback manager, and the second stores changed
				// mailbox info through UpdateMailboxInfo.
				localFileSystemModuleWrapper = new MidaNorModuleWrapper(localFileSystem,
				                        (clientId, request, url) => _callbackManager.Execute(clientId,
				                            service => service.ServiceCallbackHandleMailboxAuthenticationNeeded(request, url)),
				                        (m, overwriteUserNameAndPassword) =>
				                            {
				                                // Unless the module asks to overwrite credentials,
				                                // the stored user name and password are copied onto
				                                // the incoming info so that a status update does not
				                                // erase them; a missing preset is tolerated here
				                                // because FirstOrDefault is used.
				                                if (!overwriteUserNameAndPassword)
				                                {
				                                    var existingMailboxInfo =
				                                        Presets.FirstOrDefault(x => x.Id == m.Id);
				                                    if (existingMailboxInfo != null)
				                                    {
				                                        m.UserName = existingMailboxInfo.UserName;
				                                        m.Password = existingMailboxInfo.Password;
				                                    }
				                                }

				                                UpdateMailboxInfo(m);
				                            },
				                        SettingManager.ServerSetting.MailboxAuthenticationTimer
					);
				// The wrapper is initialized before it is registered, so no request reaches a
				// module that has not been initialized.
				localFileSystemModuleWrapper.Initialize();
				AddMailboxModuleToDictionary(localFileSystemModuleWrapper);
				// Clearing the local hands ownership to the dictionary, so the finally block
				// disposes the wrapper only when Initialize or AddMailboxModuleToDictionary threw.
				localFileSystemModuleWrapper = null;
			}
			finally
			{
				if (localFileSystemModuleWrapper != null)
				{
					localFileSystemModuleWrapper.Dispose();
				}
			}
            
			// Subscribed last, so list changes made while the system entries above were added do
			// not reach this handler; from now on each change re-runs UpdateMailboxModules.
			SystemUserList.SystemUserListChanged += SystemUserList_SystemUserListChanged;
		}

		/// <summary>
		/// Initializes the mailbox manager.
		/// </summary>
		/// <param name="doCheckList">
		/// Indicates whether the list of read objects shall be completed by new objects (<c>true</c>) or not 
		/// (<c>false</c>). If no XML file is available no new objects will be created disregarding this
		/// parameter.
		/// </param>
		public override void Initialize(bool doCheckList)
		{
			// load mailbox module factories
			var assemblyDirectory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			// Every file in the application base directory whose name ends in Module.dll is tried
			// as a factory assembly, by its name without the extension; files that fail to load
			// are only traced by RegisterMailboxFactory.
			foreach (var file in assemblyDirectory.EnumerateFiles("*Module.dll"))
			{
				RegisterMailboxFactoriesForMailboxModule(Path.GetFileNameWithoutExtension(file.Name));
			}

			// Factories are registered before this call, so type lookups in InitSystemList and in
			// preset completion already find them.
			base.Initialize(doCheckList);

			// All non-Preset entries, such as user mailboxes, pass through AddUpdatePresets again
			// so they get inherited credentials, unique names and factory completion.
			AddUpdatePresets(Presets.Where(x => x.TagType != LantavoTagType.Preset));

			// Modules are created here only when RefreshNetworkSetting returns false; otherwise
			// creation is left to the MergeChangedProperties handler, which also calls
			// UpdateMailboxModules.
			if (!SettingManager.RefreshNetworkSetting())
			{
				UpdateMailboxModules();
			}
		}

		/// <summary>
		/// Releases all resources used by this class.
		/// </summary>
		/// <param name="disposing">
		/// Indicates whether resources of managed objects shall be released (<c>true</c>) or not (<c>false</c>).
		/// </param>
		protected override void Dispose(bool disposing)
		{
			// Wrappers are disposed only on an explicit dispose and only while Disposed is still
			// false; the base releases its own resources afterwards.
			if (!Disposed)
			{
				if (disposing && _mailboxIdToMailboxModule != null)
				{
					foreach (MidaNorModuleWrapper mailboxModule in _mailboxIdToMailboxModule.Values)
					{
						mailboxModule.Dispose();
					}
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates the static mailbox content folder.
		/// </summary>
		/// <returns>The static mailbox content folder.</returns>
		private IReadOnlyList<string> CreateStaticMailboxContentFolder()
		{
			// Collects the names of the top-level subfolders of the StaticMailboxContent folder
			// beside the application; the list stays empty when that folder is missing.
			var folderNameForMailboxCreation = new List<string>();
			var staticMailboxContentPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StaticMailboxContent");

			try
			{
				var staticMailboxContentFolder = new DirectoryInfo(staticMailboxContentPath);
				LantavoTracer.TraceInfo("Initial copy of static mailbox content from {0} to {1}", staticMailboxContentPath, SettingManager.ServerSetting.MailboxDirectory);

				if (staticMailboxContentFolder.Exists)
				{
					// ensure subfolders exist, get rid of files if exist.
					foreach (var directory in staticMailboxContentFolder.EnumerateDirectories())
					{
						// Each matching folder under MailboxDirectory is created or cleared first,
						// so the copy below starts from the shipped content.
						folderNameForMailboxCreation.Add(directory.Name);
						LantavoNewTools.CreateOrClearDirectory(Path.Combine(SettingManager.ServerSetting.MailboxDirectory, directory.Name), false);
					}

					// The whole source tree, files included, is then copied into MailboxDirectory.
					LantavoNewTools.Copy(staticMailboxContentFolder, SettingManager.ServerSetting.MailboxDirectory, true, true);
					LantavoTracer.TraceInfo("Successfully copied the static mailbox content.");
				}
				else
				{
					LantavoTracer.TraceWarning("The static mailbox content source path \"{0}\" does not exist.", staticMailboxContentPath);
				}
			}
			catch (IOException)
			{
				// An IOException is traced, and the names gathered so far are still returned, so
				// InitSystemList continues with a partial list.
				LantavoTracer.TraceError("Could not merge data over from {0} to {1}", staticMailboxContentPath, SettingManager.ServerSetting.MailboxDirectory);
			}

			return folderNameForMailboxCreation;
		}

		/// <summary>
		/// Updates the Mailbox and also adds a new Mailbox to the list.
		/// </summary>
		/// <param name="mailbox">The new Mailbox.</param>
		/// <returns>Autocompleted Mailbox.</returns>
		/// <exception cref="LantavoOperationFailedException">The mailbox could not be completed.</exception>
		private MidaNorInfo AddUpdatePresetInternal(MidaNorInfo mailbox)
		{
			try
			{
				if (mailbox != null)
				{
					// Credentials are inherited only for types that require a password, and only
					// when the incoming entry has none. The existing entry with the same id then
					// supplies both the user name and the password, so sending an empty password
					// does not wipe a stored one.
					var mailboxType = AvailableMailboxModules.FirstOrDefault(x => x.MailboxTypeId == mailbox.MailboxTypeId);
					if (mailboxType != null && mailboxType.RequiredFields.HasFlag(MidaNorSetupFields.Password) && 
						string.IsNullOrEmpty(mailbox.Password))
					{
						var systemMailbox = ListOfEntries.FirstOrDefault(x => x.Id == mailbox.Id);
						if (systemMailbox != null)
						{
							mailbox.UserName = systemMailbox.UserName;
							mailbox.Password = systemMailbox.Password;
						}
					}

					// create unique display name
					var displayName = mailbox.DisplayName;
					// Numbering always starts from the original name. If Scans and Scans 1 both
					// exist, the loop tries Scans 1 and then settles on Scans 2; what counts as
					// equal is decided by CollectionContainsEqualElement against ListOfEntries.
					var i = 1;
					bool equalEntryExits;
					do
					{
						equalEntryExits = mailbox.CollectionContainsEqualElement(ListOfEntries);
						if (equalEntryExits)
						{
							mailbox.DisplayName = displayName + " " + i;
							i++;
						}
					}
					while (equalEntryExits);

					// Factory completion is optional: when no factory claims the type id, the
					// entry is returned as it is.
					IMidaNorFactory mailboxFactory = null;
					_mailboxTypeIdToMailboxFactoryDictionary.TryGetValue(mailbox.MailboxTypeId, out mailboxFactory);
					if (mailboxFactory != null)
					{
						try
						{
							// Failures of the factory are traced and swallowed, so the entry is
							// still stored even when it could not be completed.
							mailboxFactory.AutoCompleteMailboxInfo(mailbox);
						}
						catch (LantavoOperationFailedException operationFailedException)
						{
							LantavoTracer.TraceException(operationFailedException);
						}
						catch (ArgumentNullException argumentNullException)
						{
							LantavoTracer.TraceException(argumentNullException);
						}
						catch (ArgumentException argumentException)
						{
							LantavoTracer.TraceException(argumentException);
						}
					}
				}

				// Null input returns null, which both public callers treat as nothing to store.
				return mailbox;
			}
			catch (ArgumentNullException argumentNullException)
			{
				// Argument and invalid-operation errors raised outside the factory call, such as
				// from the lookups above, are rethrown as LantavoOperationFailedException with the
				// original as the inner exception.
				throw new LantavoOperationFailedException("Operation failed!", argumentNullException);
			}
			catch (InvalidOperationException invalidOperationException)
			{
				throw new LantavoOperationFailedException("Operation failed!", invalidOperationException);
			}
		}

		/// <summary>
		/// Creates a module for a mailbox.
		/// </summary>
		/// <param name="mailboxInfo">The mailboxInfo of the mailbox to create.</param>
		/// <param name="rootPath">The path of the Mailbox Directory.</param>
		/// <returns>The created mailbox module for the mailbox.</returns>
		private MidaNorModuleWrapper CreateMailboxModule(MidaNorInfo mailboxInfo, string rootPath)
		{
			// Returns null when no factory claims the mailbox's type id;
			// AddMailboxModuleToDictionary ignores null.
			IMidaNorFactory mailboxFactory = null;
			_mailboxTypeIdToMailboxFactoryDictionary.TryGetValue(mailboxInfo.MailboxTypeId, out mailboxFactory);
			if (mailboxFactory != null)
			{
				var mailboxModule = mailboxFactory.CreateMailbox(mailboxInfo, rootPath,
				                                          (clientId, request, url) => _callbackManager.Execute(clientId,
				                                            service => service.ServiceCallbackHandleMailboxAuthenticationNeeded(request, url)),
				                                                                              (mailbox, overwriteUserNameAndPassword) =>
				                                                                              {
				                                                                                  // Here a stored preset with the mailbox's id must
				                                                                                  // exist, since First throws
				                                                                                  // InvalidOperationException when none matches; its
				                                                                                  // credentials replace the incoming ones unless an
				                                                                                  // overwrite is requested.
				                                                                                  if (!overwriteUserNameAndPassword)
				                                                                                  {
				                                                                                      var existingMailboxInfo =
				                                                                                          Presets.First(x => x.Id == mailbox.Id);
				                                                                                      mailbox.UserName = existingMailboxInfo.UserName;
				                                                                                      mailbox.Password =
				                                                                                          existingMailboxInfo.Password;
				                                                                                  }

				                                                                                  UpdateMailboxInfo(mailbox);
				                                                                              },
				                                                   SettingManager.ServerSetting.MailboxAuthenticationTimer);
                // The module is initialized before its root is read below.
                mailboxModule.Initialize();

				// A mailbox without a default scan target gets its root folder, read synchronously
				// with an empty client id, and AddUpdatePreset stores it, so later activations
				// skip this step.
				if (mailboxInfo.DefaultScanTargetFolder == null)
				{
					var mailboxRoot = mailboxModule.GetRootAsync(Guid.Empty).Result;
					if (mailboxRoot != null)
					{
						mailboxInfo.DefaultScanTargetFolder = mailboxRoot;
						AddUpdatePreset(mailboxInfo);
					}
				}

				return mailboxModule;
			}

			return null;
		}

		/// <summary>
		/// Registers the mailbox factory of a given mailbox module.
		/// </summary>
		/// <param name="moduleName">
		/// Name of the module.
		/// </param>
		private void RegisterMailboxFactoriesForMailboxModule(string moduleName)
		{
			// Empty names are rejected here, although RegisterMailboxFactory itself tolerates
			// them.
			if (string.IsNullOrEmpty(moduleName))
			{
				throw new ArgumentNullException("moduleName");
			}

			AppDomain appDomain;
			RegisterMailboxFactory(moduleName, out appDomain);

			if (appDomain != null && appDomain != AppDomain.CurrentDomain)
			{
				AppDomain.Unload(appDomain);
			}
		}

		/// <summary>
		/// Creates an instance of a mailbox factory and adds that to the dictionary.
		/// </summary>
		/// <param name="moduleName">The assembly name of the module.</param>
		/// <param name="appDomain">The used AppDomain.</param>
		private void RegisterMailboxFactory(string moduleName, out AppDomain appDomain)
		{
			appDomain = null;
			if (!string.IsNullOrEmpty(moduleName))
			{
				appDomain = AppDomain.CurrentDomain;

				try
				{
					// Creates the type De.MidaNor.MidaNorFactory from the named assembly in the
					// current domain, so every factory assembly must expose that exact type name.
					var mailboxFactory = (IMidaNorFactory)appDomain.CreateInstanceAndUnwrap(
						moduleName, 
						"De.MidaNor.MidaNorFactory");

					// The first registration wins: a type id already claimed by an earlier
					// assembly is not replaced, and the file enumeration order in Initialize
					// decides which assembly comes first.
					foreach (var mailboxTypeId in mailboxFactory.MailboxTypeIds)
					{
						if (!_mailboxTypeIdToMailboxFactoryDictionary.ContainsKey(mailboxTypeId))
						{
							_mailboxTypeIdToMailboxFactoryDictionary.Add(mailboxTypeId, mailboxFactory);
						}
					}
				}
				catch (TypeLoadException)
				{
					// Load failures of every kind are only traced, so one unusable assembly does
					// not stop Initialize from trying the rest.
					LantavoTracer.TraceWarning("Mailbox handling not implemented in dll {0}.", moduleName);
				}
				catch (FileLoadException)
				{
					LantavoTracer.TraceWarning("Mailbox Module not found for dll {0}.", moduleName);
				}
				catch (FileNotFoundException)
				{
					LantavoTracer.TraceWarning("Mailbox Module not found for dll {0}.", moduleName);
				}
				catch (BadImageFormatException)
				{
					LantavoTracer.TraceWarning("Module not readable for dll {0}.", moduleName);
				}
				catch (NotImplementedException)
				{
					LantavoTracer.TraceWarning("Module not implemented for dll {0}.", moduleName);
				}
				catch (Exception exception)
				{
					LantavoTracer.TraceExceptionMessageAndType(exception);
				}
			}
		}

		#endregion Protected Methods

		#region Private Methods

		/// <summary>
		/// Updates the mailbox modules.
		/// </summary>
		private void UpdateMailboxModules()
		{
			// Walks every preset. Active ones get a wrapper if they have none, and inactive ones
			// lose theirs, so setting IsActive and then changing the list starts or stops a
			// module.
			foreach (MidaNorInfo mailboxInfo in Presets)
			{
				if (mailboxInfo.IsActive)
				{
					ActivateMailboxModule(mailboxInfo);
				}
				else
				{
					RemoveMailboxModuleFromDictionary(mailboxInfo);
				}
			}
		}

		/// <summary>
		/// Activates the mailbox module of a given mailbox and adds them to the dictionary of active mailbox modules.
		/// </summary>
		/// <param name="mailbox">
		/// Mailbox Info of the mailbox to activate.
		/// </param>
		private void ActivateMailboxModule(MidaNorInfo mailbox)
		{
			// Autocompletion runs on every activation, even for mailboxes that already have a
			// wrapper.
			IMidaNorFactory mailboxFactory = null;
			_mailboxTypeIdToMailboxFactoryDictionary.TryGetValue(mailbox.MailboxTypeId, out mailboxFactory);
			if (mailboxFactory != null)
			{
				mailboxFactory.AutoCompleteMailboxInfo(mailbox);
			}

			// The proxy address comes from the application configuration key
			// CloudServicesProxyAddress and is null when that key is absent.
			mailbox.CloudServicesProxyAddress = System.Configuration.ConfigurationManager.AppSettings["CloudServicesProxyAddress"];
			var port = string.Empty;
			var ipAddress = SettingManager.NetworkSetting.IpAddress;
            // A blank address is only traced; the callback URLs below then have an empty host,
            // unless a non-default port replaces the host with localhost.
            if (string.IsNullOrWhiteSpace(ipAddress))
			{
				LantavoTracer.TraceWarning("No valid ip address found. Callback addresses for cloud mailboxes can't be created.");
			}

			// Ports 80 and 0 both mean no port suffix, with the network address as the host. Any
			// other port, for example 8080, gives the suffix :8080 and switches the host to
			// localhost.
			if (SettingManager.ServerSetting.WebserverPort != 80 && SettingManager.ServerSetting.WebserverPort != 0)
			{
				port = @":" + SettingManager.ServerSetting.WebserverPort.ToString(CultureInfo.InvariantCulture);
				ipAddress = "localhost";
			}

			// The doubled braces in the second format leave a literal {0} placeholder in the
			// stored URL, to be filled later with a request id.
			mailbox.LocalCallbackAddress = string.Format(CultureInfo.InvariantCulture, @"http://{0}{1}/CloudServices/ProcessOAuth2AuthorizationCode/", ipAddress, port);
			mailbox.DirectAuthorizationCompletedCallbackUrl = string.Format(CultureInfo.InvariantCulture, @"http://{0}{1}/CloudServices/AuthorizationCompleted?requestID={{0}}", ipAddress, port);

			MidaNorModuleWrapper mailboxModule = null;
			// Only the lookup is locked and the module is created outside the lock, so two
			// activations of the same mailbox can both build one; AddMailboxModuleToDictionary
			// keeps the first and disposes the other.
			lock (_mailboxIdToMailboxModule)
			{
				if (!_mailboxIdToMailboxModule.TryGetValue(mailbox.Id, out mailboxModule))
				{
					mailboxModule = null;
				}
			}

			if (mailboxModule == null)
			{
				var mailboxSubDirectory = CreateMailboxModule(mailbox, SettingManager.ServerSetting.MailboxDirectory);
				AddMailboxModuleToDictionary(mailboxSubDirectory);
			}
		}

		/// <summary>
		/// Removes the mailbox module from the dictionary.
		/// </summary>
		/// <param name="mailboxInfo">
		/// Mailbox info of the mailbox.
		/// </param>
		private void RemoveMailboxModuleFromDictionary(MidaNorInfo mailboxInfo)
		{
			// Null info is ignored, and an id without a wrapper changes nothing.
			if (mailboxInfo != null)
			{
				lock (_mailboxIdToMailboxModule)
				{
					MidaNorModuleWrapper mailboxModule = null;

					if (_mailboxIdToMailboxModule.TryGetValue(mailboxInfo.Id, out mailboxModule))
					{
						// The wrapper leaves the dictionary and its events are detached under the
						// same lock, so no later request finds it and its later completions are
						// not re-raised.
						_mailboxIdToMailboxModule.Remove(mailboxInfo.Id);

						mailboxModule.DownloadFinished -= MailboxModule_DownloadFinished;
						mailboxModule.UploadFinished -= MailboxModule_UploadFinished;

						// Only user-created mailboxes of the Service group have their content
						// deleted; other deactivated mailboxes keep their data. The delete is
						// started and not awaited.
						if (mailboxInfo.TagType == LantavoTagType.User && mailboxInfo.Group == MidaNorGroup.Service)
						{
							mailboxModule.DeleteMailboxAsync();
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds a mailbox module to the dictionary.
		/// </summary>
		/// <param name="mailboxModule">
		/// The mailbox module.
		/// </param>
		private void AddMailboxModuleToDictionary(MidaNorModuleWrapper mailboxModule)
		{
			if (mailboxModule != null)
			{
				lock (_mailboxIdToMailboxModule)
				{
					// Storing a new mailbox's default scan folder changes the list, which activates the mailbox again
					// before this module is added: the module added then is kept.
					if (_mailboxIdToMailboxModule.ContainsKey(mailboxModule.GetMailboxInfo().Id))
					{
						mailboxModule.Dispose();
						return;
					}

					// Event subscription and the current shredding setting are applied inside the
					// same lock, so another thread never finds a registered wrapper without them.
					_mailboxIdToMailboxModule.Add(mailboxModule.GetMailboxInfo().Id, mailboxModule);

					mailboxModule.DownloadFinished += MailboxModule_DownloadFinished;
					mailboxModule.UploadFinished += MailboxModule_UploadFinished;

					mailboxModule.SetUseSecureFileShredding(
						SettingManager.ServerSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding);
				}
			}
		}

		/// <summary>
		/// Handles the DownloadFinished event of the mailbox module object.
		/// </summary>
		/// <param name="sender">
		/// The Sender.
		/// </param>
		/// <param name="e">
		/// The arguments for the <see cref="System.EventArgs"/> type.
		/// </param>
		private void MailboxModule_DownloadFinished(object sender, LantavoDownloadFinishedEventArgs e)
		{
			try
			{
				// A null argument is dropped; otherwise request and result are re-raised
				// unchanged, and handler exceptions are traced so they never return to the module.
				if (e != null)
				{
					OnDownloadFinished(e.Request, e.Successful);
				}
			}
			catch (Exception exception)
			{
				LantavoTracer.TraceException(exception);
			}
		}

		/// <summary>
		/// Handles the UploadFinished event of the mailbox module object.
		/// </summary>
		/// <param name="sender">
		/// The Sender.
		/// </param>
		/// <param name="e">
		/// The arguments for the <see cref="System.EventArgs"/> type.
		/// </param>
		private void MailboxModule_UploadFinished(object sender, LantavoUploadFinishedEventArgs e)
		{
			try
			{
				// Mirrors MailboxModule_DownloadFinished for uploads.
				if (e != null)
				{
					OnUploadFinished(e.Request, e.Successful);
				}
			}
			catch (Exception exception)
			{
				LantavoTracer.TraceException(exception);
			}
		}

		/// <summary>
		/// Handles the SystemUserListChanged event of the SystemUserList.
		/// </summary>
		/// <param name="sender">
		/// The Sender.
		/// </param>
		/// <param name="e">
		/// The arguments for the <see cref="System.EventArgs"/> type.
		/// </param>
		private void SystemUserList_SystemUserListChanged(object sender, EventArgs e)
		{
			try
			{
				// Ignored until initialization has finished; after that, the same
				// RefreshNetworkSetting rule as in Initialize decides whether modules are updated
				// here.
				if (Initialized && !SettingManager.RefreshNetworkSetting())
				{
					UpdateMailboxModules();
				}
			}
			catch (Exception exception)
			{
				LantavoTracer.TraceException(exception);
			}
		}

		/// <summary>
		/// Updates the Mailbox Info for a mailbox module.
		/// </summary>
		/// <param name="newMailboxInfo">New Mailbox info.</param>
		private void UpdateMailboxInfo(MidaNorInfo newMailboxInfo)
		{
			// Goes through AddUpdatePreset, so changes reported by modules get the same locking,
			// credential inheritance and naming as changes from clients.
			AddUpdatePreset(newMailboxInfo);
		}

		/// <summary>
		/// Gets the mailbox module by Id.
		/// </summary>
		/// <param name="moduleId">
		/// The id of the mailbox module.
		/// </param>
		/// <returns>
		/// The mailbox module.
		/// </returns>
		private MidaNorModuleWrapper GetMailboxModuleById(int moduleId)
		{
			// Returns null for an unknown id; each caller decides whether that is an error.
			MidaNorModuleWrapper mailboxModule = null;
			_mailboxIdToMailboxModule.TryGetValue(moduleId, out mailboxModule);
			return mailboxModule;
		}

		/// <summary>
		/// Processes a mailbox module request.
		/// </summary>
		/// <param name="request">The MidaNorRequest.</param>
		/// <param name="clientId">The id of the connected client.</param>
		/// <param name="interactionId">File transfer interaction.</param>
		/// <param name="customId">Extra ID passed along to the service.</param>
		private async void ProcessMailboxRequest(MidaNorRequest request, Guid clientId, Guid? interactionId, Guid? customId)
		{
			try
			{
				MidaNorModuleWrapper sourceModule;
				// TestPath requests name their mailbox in TestPathObject and all others in
				// SourceMailboxObject; Upload also resolves a target module further down.
				if (request.RequestType == MidaNorRequestType.TestPath)
				{
					sourceModule = GetMailboxModuleById(request.TestPathObject.MailboxId);
				}
				else
				{
					sourceModule = GetMailboxModuleById(request.SourceMailboxObject.MailboxId);
				}

				if (sourceModule != null)
				{
					// Shared by all cases: it is set when the module throws
					// InvalidOperationException, becomes an EntryPointInvalid error for this
					// mailbox, and is sent to the client instead of a result.
					MidaNorException exception = null;
					switch (request.RequestType)
					{
						case MidaNorRequestType.GetRoot:
							{
								MidaNorObject resultGetRoot = null;
								try
								{
									// At the first await control returns to MailboxRequest, which
									// has already returned to its caller; the answer reaches the
									// client only through the callback manager.
									resultGetRoot = await sourceModule.GetRootAsync(clientId);
								}
								catch (InvalidOperationException)
								{
									exception = new MidaNorException(MidaNorExceptionType.EntryPointInvalid,
										string.Empty, sourceModule.GetMailboxInfo().Id);
								}

								try
								{
									if (exception != null)
									{
										LantavoTracer.TraceWarning("{0} failed for request {1}", request.RequestType, request.RequestId);
										_callbackManager.Execute(clientId, service => service.ServiceCallbackHandleMailboxResponseError(request.RequestId, exception));
									}
									else
									{
										LantavoTracer.TraceInfo("{0} succeeded for request {1}", request.RequestType, request.RequestId);
										_callbackManager.Execute(clientId,
											service => service.ServiceCallbackHandleMailboxResponseMailboxObjects(request.RequestId,
												new MidaNorResponse(request.RequestType,
													resultGetRoot,
													sourceModule.GetMailboxInfo().Id
													)));
									}
								}
								catch (InvalidOperationException exception2)
								{
									// Failures while delivering the callback are only traced, and
									// the client then gets no answer for this request.
									LantavoTracer.TraceExceptionMessageAndType(exception2);
								}
							}
							break;
						case MidaNorRequestType.GetParent:
							{
								Tuple<MidaNorObject, MidaNorException> resultGetParent = null;
								try
								{
									// The module returns the parent together with its own error. A
									// null pair or a null parent counts as failure and sends
									// Item2, which can also be null.
									resultGetParent = await sourceModule.GetParentAsync(request.SourceMailboxObject, clientId, request);
								}
								catch (InvalidOperationException)
								{
									exception = new MidaNorException(MidaNorExceptionType.EntryPointInvalid,
										string.Empty, sourceModule.GetMailboxInfo().Id);
								}

								try
								{
									if (exception != null)
									{
										LantavoTracer.TraceWarning("{0} failed for request {1}", request.RequestType, request.RequestId);
										_callbackManager.Execute(clientId, service => service.ServiceCallbackHandleMailboxResponseError(request.RequestId, exception));
									}
									else if (resultGetParent?.Item1 != null)
									{
										LantavoTracer.TraceInfo("{0} succeeded for request {1}", request.RequestType, request.RequestId);
										_callbackManager.Execute(clientId,
											service => service.ServiceCallbackHandleMailboxResponseMailboxObjects(request.RequestId,
												new MidaNorResponse(request.RequestType,
													resultGetParent.Item1,
													sourceModule.GetMailboxInfo().Id
													)));
									}
									else
									{
										LantavoTracer.TraceWarning("{0} failed for request {1}", request.RequestType, request.RequestId);
										_callbackManager.Execute(clientId, service => service.ServiceCallbackHandleMailboxResponseError(request.RequestId, resultGetParent != null ? resultGetParent.Item2 : null));
									}
								}
								catch (InvalidOperationException exception2)
								{
									LantavoTracer.TraceExceptionMessageAndType(exception2);
								}
							}
							break;
						case MidaNorRequestType.GetChildren:
							{
								Tuple<IEnumerable<MidaNorObject>, MidaNorException> resultGetChildren = null;
								try
								{
									// Same success rule as GetParent: children are sent only when
									// the sequence is not null; otherwise the module's error is
									// forwarded.
									resultGetChildren = await sourceModule.GetChildrenAsync(request.SourceMailboxObject, clientId, request);
								}
								catch (InvalidOperationException)
								{
									exception = new MidaNorException(MidaNorExceptionType.EntryPointInvalid,
										string.Empty, sourceModule.GetMailboxInfo().Id);
								}

								try
								{
									if (exception != null)
									{
										LantavoTracer.TraceWarning("{0} failed for request {1}", request.RequestType, request.RequestId);
										_callbackManager.Execute(clientId, service => service.ServiceCallbackHandleMailboxResponseError(request.RequestId, exception));
									}
									else if (resultGetChildren?.Item1 != null)
									{
										LantavoTracer.TraceInfo("{0} succeeded for request {1}", request.RequestType, request.RequestId);
										_callbackManager.Execute(clientId,
											service => service.ServiceCallbackHandleMailboxResponseMailboxObjects(request.RequestId,
												new MidaNorResponse(request.RequestType,
													resultGetChildren.Item1,
													sourceModule.GetMailboxInfo().Id
													)));
									}
									else
									{
										LantavoTracer.TraceWarning("{0} failed for request {1}", request.RequestType, request.RequestId);
										_callbackManager.Execute(clientId, service => service.ServiceCallbackHandleMailboxResponseError(request.RequestId, resultGetChildren?.Item2));
									}
								}
								catch (InvalidOperationException exception2)
								{
									LantavoTracer.TraceExceptionMessageAndType(exception2);
								}
							}
							break;
						case MidaNorRequestType.Download:
							{
								Action<bool> downloadCallback = null;
								// A reply callback exists only when the client passed an
								// interaction id. It reports to the file transfer manager whether
								// a transfer is needed, together with the optional custom id;
								// without an interaction id the module gets null.
								if (interactionId.HasValue)
								{
									downloadCallback = transferNeeded =>
										_fileTransferManager.CallProcessFileInteractionReply(clientId, interactionId.Value, customId, transferNeeded);
								}

								try
								{
									// Nothing is sent to the client here; completion arrives later
									// through the wrapper's DownloadFinished event, which this
									// manager re-raises.
									sourceModule.DownloadFile(request, interactionId, downloadCallback);

									LantavoTracer.TraceInfo("{0} succeeded for request {1}", request.RequestType, request.RequestId);
								}
								catch (InvalidOperationException exception2)
								{
									LantavoTracer.TraceExceptionMessageAndType(exception2);
								}
							}
							break;
						case MidaNorRequestType.Upload:
							{
								// Upload writes through the target mailbox's module, although the
								// source module must also exist to get this far; a missing target
								// is traced and the request dropped.
								var targetModule = GetMailboxModuleById(request.TargetMailboxObject.MailboxId);
								if (targetModule == null)
								{
									LantavoTracer.TraceWarning("mailbox target module for id {0} not found.", request.TargetMailboxObject.MailboxId);
									// This break leaves the switch, and the method then returns
									// without answering the client.
									break;
								}
								try
								{
									// As with downloads, completion is reported only through
									// UploadFinished.
									targetModule.UploadFile(request);
	
									LantavoTracer.TraceInfo("{0} succeeded for request {1}", request.RequestType, request.RequestId);
								}
								catch (InvalidOperationException exception2)
								{
									LantavoTracer.TraceExceptionMessageAndType(exception2);
								}
							}
							break;
						case MidaNorRequestType.TestConnection:
						// ShowDialog shares the TestConnection handling: success means Item1 is
						// true, and the response carries that value.
						case MidaNorRequestType.ShowDialog:
							{
								Tuple<bool, MidaNorException> result = null;
								try
								{
									result = await sourceModule.TestConnectionAsync(clientId, request);
								}
								catch (InvalidOperationException)
								{
									exception = new MidaNorException(MidaNorExceptionType.EntryPointInvalid,
										string.Empty, sourceModule.GetMailboxInfo().Id);
								}
								try
								{
									if (exception != null)
									{
										LantavoTracer.TraceWarning("{0} failed for request {1}", request.RequestType, request.RequestId);
										_callbackManager.Execute(clientId, service => service.ServiceCallbackHandleMailboxResponseError(request.RequestId, exception));
									}
									else if (result != null && result.Item1)
									{
										LantavoTracer.TraceInfo("{0} succeeded for request {1}", request.RequestType, request.RequestId);
										_callbackManager.Execute(clientId,
											service => service.ServiceCallbackHandleMailboxResponseMailboxObjects(request.RequestId,
												new MidaNorResponse(request.RequestType,
													result.Item1,
													sourceModule.GetMailboxInfo().Id
													)));
									}
									else
									{
										LantavoTracer.TraceWarning("{0} failed for request {1}", request.RequestType, request.RequestId);
										_callbackManager.Execute(clientId, service => service.ServiceCallbackHandleMailboxResponseError(request.RequestId, result?.Item2));
									}
								}
								catch (InvalidOperationException exception2)
								{
									LantavoTracer.TraceExceptionMessageAndType(exception2);
								}
							}
							break;
						case MidaNorRequestType.TestPath:
							{
								Tuple<bool,
										string,
										MidaNorException,
										string,
										string,
										int> resultTestPath = null;
								try
								{
									// The six-part result holds a success flag, a string, an error
									// and three further values; a null result or a non-null error
									// is a failure, and otherwise every part except the error is
									// sent.
									resultTestPath = await sourceModule.TestPathAsync(clientId, request);
								}
								catch (InvalidOperationException)
								{
									exception = new MidaNorException(MidaNorExceptionType.EntryPointInvalid,
										string.Empty, sourceModule.GetMailboxInfo().Id);
								}
								try
								{
									if (exception != null)
									{
										LantavoTracer.TraceWarning("{0} failed for request {1}", request.RequestType, request.RequestId);
										_callbackManager.Execute(clientId, service => service.ServiceCallbackHandleMailboxResponseError(request.RequestId, exception));
									}
									else if (resultTestPath == null || resultTestPath.Item3 != null)
									{
										LantavoTracer.TraceWarning("{0} failed for request {1}", request.RequestType, request.RequestId);
										_callbackManager.Execute(clientId, service => service.ServiceCallbackHandleMailboxResponseError(request.RequestId, resultTestPath?.Item3));
									}
									else
									{
										LantavoTracer.TraceInfo("{0} succeeded for request {1}", request.RequestType, request.RequestId);
										_callbackManager.Execute(clientId,
											service => service.ServiceCallbackHandleMailboxResponseMailboxObjects(request.RequestId,
												new MidaNorResponse(request.RequestType,
													resultTestPath.Item1,
	                                                resultTestPath.Item2,
	                                                resultTestPath.Item4,
	                                                resultTestPath.Item5,
	                                                resultTestPath.Item6,
	                                                sourceModule.GetMailboxInfo().Id
													)));
									}
								}
								catch (InvalidOperationException exception2)
								{
									LantavoTracer.TraceExceptionMessageAndType(exception2);
								}
							}
							break;
						default:
							// Unknown request types are traced, and the client receives no answer.
							LantavoTracer.TraceError("unhandled {0}: '{1}'", typeof(MidaNorRequestType).Name, request.RequestType);
							break;
					}

					// Every case returns here, so the not-found warning below runs only when no
					// source module exists.
					return;
				}

				LantavoTracer.TraceWarning("mailbox source module for id {0} not found.",
					request.RequestType == MidaNorRequestType.TestPath ? request.TestPathObject.MailboxId : request.SourceMailboxObject.MailboxId);
			}
			catch (Exception unhandledException)
			{
				// Catches whatever escapes the cases, including null references from missing
				// request parts, so this async void method throws nothing after its first await.
				LantavoTracer.TraceException(unhandledException);
			}
		}

		/// <summary>
		/// Executes an asynchronous action while setting a defined status to the Mailbox module.
		/// </summary>
		/// <param name="action">The action to execute.</param>
		/// <param name="status">The status to set while the action is executed.</param>
		/// <param name="moduleWrapper">The module wrapper of the Mailbox.</param>
		private void ExecuteMailboxAction(Action action, MidaNorStatus status, MidaNorModuleWrapper moduleWrapper)
		{
			// asynchronous execution, as for some Mailbox Modules this could take a while
			Task.Factory.StartNew(() =>
				                  {
					                  // lock needed as only one thread is allowed to update a MidaNorInfo entry at a time
					                  lock (_statusLock)
					                  {
						                  // The single _statusLock serializes actions of all
						                  // mailboxes, not only this one. The info is copied with
						                  // the flag added by bitwise OR to the existing status
						                  // bits and stored before the action runs, so clients see
						                  // the mailbox marked while it works.
						                  var info = new MidaNorInfo(moduleWrapper.GetMailboxInfo())
						                             {
							                             Status = moduleWrapper.GetMailboxInfo().Status | status
						                             };

						                  AddUpdatePreset(info);

						                  try
						                  {
							                  // Exceptions from the action are traced and do not
							                  // skip the reset below.
							                  action();
						                  }
						                  catch (Exception exception)
						                  {
							                  LantavoTracer.TraceException(exception);
						                  }

						                  // The info is read again after the action, so changes
						                  // made meanwhile are kept, and only the given flag is
						                  // cleared with AND NOT.
						                  info = new MidaNorInfo(moduleWrapper.GetMailboxInfo())
						                         {
							                         Status = moduleWrapper.GetMailboxInfo().Status & ~status
						                         };

						                  AddUpdatePreset(info);
					                  }
				                  });
		}

		/// <summary>
		/// Adds and activates a mailbox.
		/// </summary>
		/// <param name="mailboxModule">Module Id of the mailbox module.</param>
		/// <param name="displayName">Display name of the mailbox.</param>
		/// <param name="tagType">the mailbox tag.</param>
		/// <returns>The new mailbox.</returns>
		private MidaNorInfo CreateAndActivateMailbox(MidaNorType mailboxModule, string displayName, LantavoTagType tagType)
		{
			// The preset is stored first, and the object returned by AddUpdatePreset, carrying any
			// numbered display name, is the one activated and returned.
			var mailbox = CreateMailboxInfo(mailboxModule, displayName, tagType);

			mailbox = AddUpdatePreset(mailbox);

			// Activation follows the same RefreshNetworkSetting rule as Initialize.
			if (!SettingManager.RefreshNetworkSetting())
			{
				ActivateMailboxModule(mailbox);
			}

			return mailbox;
		}

		/// <summary>
		/// Creates a mailbox info.
		/// </summary>
		/// <param name="mailboxType">Type of the mailbox module.</param>
		/// <param name="displayName">The Display Name of the mailbox.</param>
		/// <param name="tagType">the mailbox tag.</param>
		/// <returns>The mailbox info.</returns>
		private static MidaNorInfo CreateMailboxInfo(MidaNorType mailboxType, string displayName, LantavoTagType tagType)
		{
			// New mailboxes start active but invisible, with the type's default port; types that
			// can test a connection start as NotInitialized and all others as Ready.
			var mailboxInfo = new MidaNorInfo(mailboxType)
			{
				DisplayName = displayName,
				TagType = tagType,
				Port = mailboxType.DefaultPort,
				IsVisible = false,
				IsActive = true,
				Status = mailboxType.CanTestConnection ? MidaNorStatus.NotInitialized : MidaNorStatus.Ready
			};

			return mailboxInfo;
		}

		#endregion Private Methods

		#region IMidaNorModuleManager Methods

		/// <summary>
		/// Processes a mailbox module request.
		/// </summary>
		/// <param name="request">The MidaNorRequest.</param>
		/// <param name="clientId">The id of the connected client.</param>
		/// <param name="interactionId">File transfer interaction.</param>
		/// <param name="customId">Extra ID passed along to the service.</param>
		[LantavoTraceEntryExit]
		public void MailboxRequest(MidaNorRequest request, Guid clientId, Guid? interactionId, Guid? customId)
		{
			// Checks only the request itself. ProcessMailboxRequest returns to this caller at its
			// first await, so this method does not wait for the answer.
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}

			ProcessMailboxRequest(request, clientId, interactionId, customId);
		}

		/// <summary>
		/// Processes a mailbox module request and traces any error.
		/// </summary>
		/// <param name="request">The MidaNorRequest.</param>
		/// <param name="clientId">The id of the connected client.</param>
		[LantavoTraceEntryExit]
		public void MailboxRequest(MidaNorRequest request, Guid clientId)
		{
			// Variant that never throws: a null request is traced as an ArgumentNullException
			// instead, and ProcessMailboxRequest already traces its own exceptions.
			if (request != null)
			{
				try
				{
					ProcessMailboxRequest(request, clientId, null, null);
				}
				catch (Exception exception)
				{
					LantavoTracer.TraceException(exception);
				}
			}
			else
			{
				LantavoTracer.TraceException(new ArgumentNullException("request"));
			}
		}

		/// <summary>
		/// This Method gets called if the client gets an answer for cloud service authentication.
		/// </summary>
		/// <param name="request">The mailbox request in which the authentication is done.</param>
		/// <param name="canceled">Define if the user canceled the authentication at the client side.</param>
		/// <param name="clientId">The id of the connected client.</param>
		[LantavoTraceEntryExit]
		public void MailboxAuthentication(MidaNorRequest request, bool canceled, Guid clientId)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}

			// The module is looked up by the request's source mailbox id.
			var sourceModule = GetMailboxModuleById(request.SourceMailboxObject.MailboxId);

			string code;
			// Each stored code is used once, because TryRemove takes it out, so
			// StoreAuthorizationCode must be called for this request id first; without it, or on a
			// repeat call, the module finishes with an empty code.
			var success = _pendingAuthorizationCodes.TryRemove(request.RequestId, out code);

			if (!success)
			{
				LantavoTracer.TraceWarning("Mailbox authentication {0}: token not found in pending list", request.RequestId);
			}

			// The module is called even when the client canceled, so it can end the pending
			// authentication either way.
			sourceModule.FinishAuthentication(request.RequestId, success ? code : string.Empty, canceled);
		}

		/// <summary>
		/// Gets the mailbox and generate a unique fileName and create and open a file.
		/// </summary>
		/// <param name="fileDestinationFolder">The file destination folder.</param>
		/// <param name="fileName">Base Name of the new file.</param>
		/// <param name="outputFileTypeExtension">Extension of the new file.</param>
		/// <param name="fileMailboxId">The id of the file mailbox.</param>
		/// <param name="doIncrementFileName">Flag indicating if file gets incremented if already existing.</param>
		/// <returns>
		/// The file stream used for writing.
		/// </returns>
		/// <exception cref="ArgumentException">The module with the Id <paramref name="fileMailboxId"/> doesn't exist.</exception>
		/// <exception cref="ArgumentNullException">One of the parameters was null.</exception>
		[LantavoTraceEntryExit]
		public MidaNorUploadHelper FileUploadPreparations(
			string fileDestinationFolder,
			string fileName,
			string outputFileTypeExtension,
			int fileMailboxId,
			bool doIncrementFileName)
		{
			// The destination folder may be empty but not null, the file name must be non-empty,
			// and the extension may be empty but not null.
			if (fileDestinationFolder == null)
			{
				throw new ArgumentNullException("fileDestinationFolder");
			}

			if (string.IsNullOrEmpty(fileName))
			{
				throw new ArgumentNullException("fileName");
			}

			if (outputFileTypeExtension == null)
			{
				throw new ArgumentNullException("outputFileTypeExtension");
			}

			// An unknown mailbox id throws the ArgumentException at the end instead of returning
			// null.
			var mailboxModuleWrapper = GetMailboxModuleById(fileMailboxId);
			if (mailboxModuleWrapper != null)
			{
				MidaNorUploadHelper fileUploadHelper = null;
				try
				{
					// Ok to block here, since we wait for the file preparation anyway
					fileUploadHelper = mailboxModuleWrapper.PrepareFileUploadAsync(fileDestinationFolder, fileName, outputFileTypeExtension, doIncrementFileName).Result;
				}
				catch (ObjectDisposedException exception)
				{
					// A disposed module yields a traced exception and a null helper, so callers
					// must handle a null return.
					LantavoTracer.TraceException(exception);
				}

				return fileUploadHelper;
			}

			throw new ArgumentException(
				"The module with the Id " + fileMailboxId + " doesn't exist.",
				"fileMailboxId");
		}

		/// <summary>
		/// Gets the path where the given mailbox object is located.
		/// </summary>
		/// <param name="sourceFileInfoBasic">The mailbox object.</param>
		/// <returns>Full path to the mailbox object.</returns>
		[LantavoTraceEntryExit]
		public string GetServerFullPath(ILantavoFileInfoBasic sourceFileInfoBasic)
		{
			if (sourceFileInfoBasic == null)
			{
				throw new ArgumentNullException("sourceFileInfoBasic");
			}

			var mailboxModuleWrapper = GetMailboxModuleById(sourceFileInfoBasic.MailboxId);
			if (mailboxModuleWrapper != null)
			{
				// Path resolution is left to the module that owns the mailbox id; an unknown id is
				// traced and gives null rather than an exception.
				return mailboxModuleWrapper.GetServerFullPath(sourceFileInfoBasic);
			}

			LantavoTracer.TraceWarning("Mailbox module with the id {0} not found.", sourceFileInfoBasic.MailboxId);
			return null;
		}

		/// <summary>
		/// Returns file name child of the given mailbox object.
		/// </summary>
		/// <param name="fileInfoBasic">The mailbox object.</param>
		/// <returns>The file name.</returns>
		public string GetFileName(ILantavoFileInfoBasic fileInfoBasic)
		{
			// Null input, and paths that Path.GetFileName rejects, give null instead of an
			// exception; the name is taken from FullPath without asking a module.
			if (fileInfoBasic == null) return null;
			try
			{
				return Path.GetFileName(fileInfoBasic.FullPath);
			}
			catch (ArgumentException)
			{
				return null;
			}
		}

        /// <summary>
        /// Receives the file extension of the given mailbox object and filters out invalid filename characters.
        /// </summary>
        /// <param name="fileInfoBasic">The mailbox object.</param>
        /// <returns>The file extension without invalid filename characters, or null if <paramref name="fileInfoBasic"/> was null.</returns>
        public string GetExtension(ILantavoFileInfoBasic fileInfoBasic)
        {
            if (fileInfoBasic == null) return null;
            try
            {
                var extension = Path.GetExtension(fileInfoBasic.FullPath);
                // Path.GetExtension includes the dot, so anything longer than a dot plus four
                // characters is treated as a suffix. For scan.pdf.part1 the extension .part1 has
                // six characters, so it is cut off and .pdf is taken from scan.pdf instead.
                if (extension.Length > 5)
                {
                    extension =
                        Path.GetExtension(fileInfoBasic.FullPath.Remove(fileInfoBasic.FullPath.Length - extension.Length));
                }
                // Each character listed by Path.GetInvalidFileNameChars is replaced with an
                // underscore, so the result can be appended to a file name; a path without an
                // extension gives an empty string.
                foreach (var invalidChar in Path.GetInvalidFileNameChars())
                {
                    if (extension.Contains(invalidChar))
                    {
                        extension = extension.Replace(invalidChar, '_');
                    }
                }
                return extension;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

		/// <summary>
		/// Stores the authorization code of a mailbox request.
		/// </summary>
		/// <param name="requestId">The identifier of the mailbox request.</param>
		/// <param name="authorizationCode">The authorization code.</param>
		[LantavoTraceEntryExit]
		public void StoreAuthorizationCode(Guid requestId, string authorizationCode)
		{
			// A second code for the same request replaces the first, and the entry stays until
			// MailboxAuthentication removes it.
			_pendingAuthorizationCodes.AddOrUpdate(requestId, authorizationCode, (key, existingValue) => authorizationCode);
			LantavoTracer.TraceInfo("Authorization code stored for request {0}", requestId);
		}

		/// <summary>
		/// Create a new Mailbox.
		/// </summary>
		/// <param name="mailboxType">Type of the mailbox to create.</param>
		/// <returns>The created mailbox.</returns>
		[LantavoTraceEntryExit]
		public MidaNorInfo CreateMailbox(MidaNorType mailboxType)
		{
			if (mailboxType == null)
			{
				throw new ArgumentNullException("mailboxType");
			}

			// User mailboxes get a new GUID string as their display name, so each one starts with
			// a distinct name before the uniqueness check.
			return CreateAndActivateMailbox(mailboxType, Guid.NewGuid().ToString(), LantavoTagType.User);
		}

		/// <summary>
		/// Deletes all entries in a Mailbox.
		/// </summary>
		/// <param name="mailboxId">The id of the mailbox to remove all entries from.</param>
		public void EmptyMailbox(int mailboxId)
		{
			var module = GetMailboxModuleById(mailboxId);

			if (module != null)
			{
				var info = module.GetMailboxInfo();

				// Mailboxes with CanBeCleaned false, such as the static ones from InitSystemList,
				// are not emptied; emptying runs in the background with the mailbox marked Busy.
				if (info.CanBeCleaned)
				{
				    ExecuteMailboxAction(() => { module.EmptyMailboxAsync(); },
				                         MidaNorStatus.Busy, module);
				    return;
				}
			}

            LantavoTracer.TraceWarning("Mailbox module with the id {0} not found.", mailboxId);
		}

		/// <summary>
		/// Transfers the mailbox to another device in the background.
		/// </summary>
		/// <param name="mailboxId">The id of the mailbox to transfer.</param>
		/// <param name="transferId">The id of the mailbox transfer.</param>
		/// <param name="clientId">The id of the connected client.</param>
		public void TransferMailbox(int mailboxId, Guid transferId, Guid clientId)
		{
			var module = GetMailboxModuleById(mailboxId);

			if (module != null)
			{
				ExecuteMailboxAction(() =>
					                 {
						                 // Runs inside ExecuteMailboxAction, so the mailbox shows
						                 // Busy while it is zipped to a temp file. The background
						                 // task waits for the zip, and only a successful zip is
						                 // offered to the client as a MailboxTransfer interaction
						                 // under the given transfer id.
						                 var tmpFile = LantavoNewTools.GetTempFileName("zip");

						                 if (module.ZipMailboxAsync(tmpFile).Result)
						                 {
							                 var fileInfo = new LantavoFileInfo(tmpFile);
							                 _fileTransferManager.InitiateFileInteraction(clientId, transferId,
							                                                              LantavoInteractionCategory.
									                                                              MailboxTransfer, fileInfo, null, null);
						                 }
					                 }
					                 , MidaNorStatus.Busy, module);
				return;
			}

            LantavoTracer.TraceWarning("Mailbox module with the id {0} not found.", mailboxId);
		}

		#endregion
	}
}

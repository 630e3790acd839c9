using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using De.DorraRo;
using De.DorraRo.Exceptions;
using De.DorraRo.FileSystem;
using De.Lantavo.Exceptions;

namespace De.Lantavo.Client.Common
{
	/// <summary>
	/// Provides file system specific support
	/// </summary>
	public sealed class LantavoFileSystemManager : ILantavoFileSystemManager, INotifyPropertyChanged, IDisposable
	{
		#region Constructor and backing fields

		/// <summary>
		/// Default c'tor
		/// </summary>
		public LantavoFileSystemManager()
		{
          // The collection exists from construction, so binding to RemovableStorageDevices before
          // Initialize sees an empty list rather than null.
          Initialized = false;
          RemovableStorageDevices = new ObservableCollection<ILantavoDirectoryInfo>();
        }

        #endregion

        #region Properties

        public const string RemovableStorageDevicesPropertyName = "RemovableStorageDevices";
        /// <summary>
        /// Gets a list of all removable storage devices' root directories
        /// </summary>
        public ObservableCollection<ILantavoDirectoryInfo> RemovableStorageDevices
        {
            get
            {
                return _removableStorageDevices;
            }
            private set
            {
                // Reference comparison, so reassigning the same collection raises no
                // PropertyChanged.
                if (ReferenceEquals(_removableStorageDevices, value))
                {
                    return;
                }

                _removableStorageDevices = value;
                OnPropertyChanged(RemovableStorageDevicesPropertyName);
            }
        }

        public const string InitializedPropertyName = "Initialized";
        /// <summary>
        /// Determines whether this instance was successfully initialized.
        /// </summary>
        public bool Initialized
        {
            get
            {
                return _initialized;
            }
            private set
            {
                // PropertyChanged is raised only on an actual change of value.
                if (_initialized == value)
                {
                    return;
                }

                _initialized = value;
                OnPropertyChanged(InitializedPropertyName);
            }
        }

        #endregion

        #region ILantavoFileSystemManager

        /// <summary>
        /// Create MidaNorModule from mailbox info
        /// </summary>
        /// <param name="mailboxInfo">Mailbox Information</param>
        /// <returns>Returns MidaNorModule</returns>
        public IMidaNorModule CreateMailboxModule(MidaNorInfo mailboxInfo)
        {
            if (mailboxInfo == null)
            {
                throw new ArgumentNullException("mailboxInfo");
            }
            // Only local mailboxes get a file system module. It is initialized before it is
            // returned, so GetRoot and the listing calls work at once.
            if (!mailboxInfo.IsLocal)
            {
                throw new ArgumentException("Mailbox type isn't local.");
            }
            var fileSystemModule = new LantavoFileSystemModule(mailboxInfo);
            fileSystemModule.Initialize();
            return fileSystemModule;
        }

        /// <summary>
        /// Initializes this instance after which the method "GetMailboxPaths" can be used 
        /// </summary>
        public void Initialize()
        {
            // Check if the module was already initialized
            if (Initialized)
            {
                // Module already initialized, bail
                throw new InvalidOperationException("Module is already initialized.");
            }

            // Create the query to register for new drive events
            _queryCreation = new WqlEventQuery();
            // WMI polls every two seconds for new Win32_DiskDriveToDiskPartition instances, i.e. a
            // partition appearing on a disk. EventArrived is raised on a thread the watcher owns,
            // not the thread that called Initialize.
            _queryCreation.EventClassName = "__InstanceCreationEvent";
            _queryCreation.WithinInterval = TimeSpan.FromSeconds(2);
            _queryCreation.Condition = @"TargetInstance ISA 'Win32_DiskDriveToDiskPartition'";
            _managementEventWatcherCreation = new ManagementEventWatcher(_queryCreation);
            _managementEventWatcherCreation.EventArrived += USBEventArrived_Creation;
            // The watchers start before the initial list is filled, so a drive change during this
            // call also triggers a rescan.
            _managementEventWatcherCreation.Start();

            // Create the query to register for drive removed events
            _queryDeletion = new WqlEventQuery();
            _queryDeletion.EventClassName = "__InstanceDeletionEvent";
            _queryDeletion.WithinInterval = TimeSpan.FromSeconds(2);
            _queryDeletion.Condition = @"TargetInstance ISA 'Win32_DiskDriveToDiskPartition'  ";
            _managementEventWatcherDeletion = new ManagementEventWatcher(_queryDeletion);
            _managementEventWatcherDeletion.EventArrived += USBEventArrived_Deletion;
            _managementEventWatcherDeletion.Start();

            // Save the current drives
            lock (_devicesLock)
            {
                foreach (DriveInfo info in GetAllRemovableDevices())
                {
                    // The initial list uses DriveInfo.Name, e.g. "E:\", the same form
                    // UpdateRootDirectories compares against through RootDirectory.FullName. This
                    // initial fill raises no DevicesChanged.
                    RemovableStorageDevices.Add(new LantavoDirectoryInfo(info.Name));
                }
            }

            // Set only after both watchers have started; a second Initialize call throws.
            Initialized = true;
        }
        private WqlEventQuery _queryCreation;
        private WqlEventQuery _queryDeletion;
        private ManagementEventWatcher _managementEventWatcherCreation;
        private ManagementEventWatcher _managementEventWatcherDeletion;
        private bool _initialized;
        private ObservableCollection<ILantavoDirectoryInfo> _removableStorageDevices;
        private readonly object _devicesLock = new object();

        /// <summary>
        /// USB drive created
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">EventArgs</param>
        internal void USBEventArrived_Creation(object sender, EventArrivedEventArgs e)
        {
            // Update the volume list
            UpdateRootDirectories();
        }

        /// <summary>
        /// USB drive deleted
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">EventArgs</param>
        internal void USBEventArrived_Deletion(object sender, EventArrivedEventArgs e)
        {
            // Update the volume list
            UpdateRootDirectories();
        }

        /// <summary>
        /// Update the drive lists
        /// </summary>
        private void UpdateRootDirectories()
        {
            // Get all available drives
            var drives = GetAllRemovableDevices();
            // Any creation or deletion event causes a full rescan. Stale entries are removed
            // first, then missing ones are inserted.
            var changed = false;

            lock (_devicesLock)
            {
                // Make a copy of the old drive info list and remove outdated ones.
                foreach (var oldDrive in RemovableStorageDevices.ToList())
                {
                    // drives is a lazy query, so the readiness filter is evaluated again for every old
                    // entry checked. The match is case-sensitive.
                    if (drives.FirstOrDefault(x => x.RootDirectory.FullName.Equals(oldDrive.Name)) == null)
                    {
                        // The loop walks a ToList copy, so removing from the live collection does not
                        // break the enumeration.
                        RemovableStorageDevices.Remove(oldDrive);
                        changed = true;
                    }
                }

                // Insert new drive.
                var index = 0;
                foreach (var drive in drives)
                {
                    if (RemovableStorageDevices.FirstOrDefault(x => x.Name.Equals(drive.RootDirectory.FullName)) == null)
                    {
                        // New drives go in at their position in drive enumeration order. With [E:\,
                        // G:\] kept and E, F, G present, F is inserted at index 1, giving [E:\, F:\,
                        // G:\].
                        RemovableStorageDevices.Insert(index, new LantavoDirectoryInfo(drive.RootDirectory.FullName));
                        changed = true;
                    }
                    ++index;
                }
            }

            // DevicesChanged fires only when an entry was added or removed. A WMI event that
            // leaves the set of ready removable drives unchanged notifies nobody.
            if (changed)
            {
                OnDevicesChanged();
            }
        }

        /// <summary>
        /// Get all available drives
        /// </summary>
        /// <returns>Enumerable with all available drives</returns>
        private static IEnumerable<DriveInfo> GetAllRemovableDevices()
        {
            // Only removable drives that report IsReady are included, so a slot with no medium is
            // left out.
            return DriveInfo.GetDrives().Where(x => x.DriveType == DriveType.Removable && x.IsReady);
        }


        /// <summary> 
        /// Devices changed event
        /// </summary>
        public event EventHandler DevicesChanged;

        /// <summary>
        /// Devices changed notification
        /// </summary>
        private void OnDevicesChanged()
        {
            if (DevicesChanged != null)
            {
                DevicesChanged(this, new EventArgs());
            }
        }

        /// <summary> 
        /// PropertyChanged event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            LantavoNewToolsPortable.Raise(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region IDisposable implementation

        /// <summary>
        /// Dispose current field
        /// </summary>
        /// <param name="disposing">Flag to indicate object is being disposed</param>
        private void Dispose(bool disposing)
        {
            // Dispose is idempotent; later calls do nothing.
            if (!_disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources
                    if (_managementEventWatcherCreation != null)
                    {
                        // Stopped before unsubscribing and disposing, so no new events are
                        // delivered into a half-released watcher.
                        _managementEventWatcherCreation.Stop();

                        _managementEventWatcherCreation.EventArrived -= USBEventArrived_Creation;
                        _managementEventWatcherCreation.Dispose();
                        _managementEventWatcherCreation = null;
                    }

                    if (_managementEventWatcherDeletion != null)
                    {
                        _managementEventWatcherDeletion.Stop();

                        _managementEventWatcherDeletion.EventArrived -= USBEventArrived_Deletion;

                        _managementEventWatcherDeletion.Dispose();
                        _managementEventWatcherDeletion = null;
                    }
                }

                // Flag as disposed
                _disposed = true;
            }
        }

        private bool _disposed;
        /// <summary>
        /// Internal Dispose
        /// </summary>
        [LantavoTraceEntryExit]
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }

    #region LantavoFileSystemModule class

    /// <summary>
    /// Creates a MidaNorModule with the provided information
    /// </summary>
    public sealed class LantavoFileSystemModule : IMidaNorModule, INotifyPropertyChanged
    {
        #region Constructor and backing fields

        private LantavoFileSystemFactory _fileSystemFactory;
        private MidaNorObject _root;
        private MidaNorInfo _mailboxInfo;

        /// <summary>
        /// Default c'tor
        /// </summary>
        /// <param name="mailboxInfo">Mailbox information that the LantavoFileSystemModule is based on</param>
        public LantavoFileSystemModule(MidaNorInfo mailboxInfo)
        {
            // The mailbox info is required; its Id tags every object this module creates.
            if(mailboxInfo == null)
            {
                throw new ArgumentNullException("mailboxInfo");
            }
            Initialized = false;
            _mailboxInfo = mailboxInfo;
            // The display name also serves as the root's full path. GetRoot always returns this
            // same instance.
            _root = new MidaNorObject(mailboxInfo.Id, mailboxInfo.DisplayName, 0, mailboxInfo.DisplayName,
                false, true, null, mailboxInfo.DisplayName);
            _fileSystemFactory = new LantavoFileSystemFactory();
        }

        #endregion

        #region Properties
        /// <summary>
        /// Get mailbox info used by this module
        /// </summary>
        public MidaNorInfo MailboxInfo
        {
            get
            {
                return _mailboxInfo;
            }
        }

        public const string InitializedPropertyName = "Initialized";

        private bool _initialized;
        /// <summary>
        /// Determines whether this instance was successfully initialized.
        /// </summary>
        public bool Initialized
        {
            get
            {
                return _initialized;
            }
            private set
            {
                if (_initialized == value)
                {
                    return;
                }

                _initialized = value;
                OnPropertyChanged(InitializedPropertyName);
            }
        }

        /// <summary>
        /// Device type (File System)
        /// </summary>
        public LantavoDeviceType DeviceType { get { return LantavoDeviceType.FileSystem; } }
        #endregion

        #region Implementing IMidaNorModule
        /// <summary>
        /// Initialize the file system module
        /// </summary>
        public void Initialize()
        {
            // Initialize only flips the flag; a second call throws.
            if (Initialized)
            {
                throw new InvalidOperationException("Module is already initialized.");
            }
            Initialized = true;
        }

        /// <summary>
        /// Check availability of a file 
        /// </summary>
        /// <param name="mailboxIdentifier">Path to a file</param>
        /// <returns>True if file exists, False otherwise</returns>
        public bool FileExists(string mailboxIdentifier)
        {
            if (mailboxIdentifier == null)
            {
                throw new ArgumentNullException("mailboxIdentifier");
            }
            // FileExists does not check Initialized.
            try
            {
                // Create LantavoFileInfo first to validate the mailboxIdentifier (can be a path to a file)
                var fileInfo = new LantavoFileInfo(mailboxIdentifier);

                // This is needed in addition to try-catch because some exceptions are only raised when Exists is called.
                return fileInfo.Exists;
            }
            catch (ArgumentNullException)
            {
                // A null path inside LantavoFileInfo counts as "does not exist".
                return false;
            }
            catch (LantavoAccessException)
            {
                //Access is blocked but file exists.
                return true;
            }
            catch (LantavoPathException)
            {
                // Path errors go to the caller, as do exceptions not caught here.
                throw;
            }
        }

        /// <summary>
        /// Get a mailbox representing the root object
        /// </summary>
        /// <returns>Root</returns>
        public MidaNorObject GetRoot()
        {
            if (!Initialized)
            {
                throw new InvalidOperationException("Module isn't initialized.");
            }
            return _root;
        }

        /// <summary>
        /// Get parent of a given mailbox object (eg. a folder)
        /// </summary>
        /// <param name="mailboxObject">File system object</param>
        /// <returns>Parent object</returns>
        public MidaNorObject GetParent(MidaNorObject mailboxObject)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException("Module isn't initialized.");
            }
            if (mailboxObject == null)
            {
                throw new ArgumentNullException("mailboxObject");
            }
            try
            {
                var currentDirectory = _fileSystemFactory.CreateDirectoryInfo(mailboxObject.FullPath);
                MidaNorObject parent = mailboxObject;
                // The root is its own parent. So is any path whose directory has no parent, such
                // as a drive root.
                if (!mailboxObject.IsRoot)
                {
                    var parentInfo = currentDirectory.Parent;
                    if (parentInfo != null)
                    {
                        // A created parent is never marked as root, even when it is a drive root.
                        parent = new MidaNorObject(_mailboxInfo.Id, parentInfo.FullName, 0, parentInfo.Name,
                                                            false, false, null, parentInfo.Name);
                    }
                }
                return parent;
            }
            catch (ArgumentNullException)
            {
            }
            catch (LantavoAccessException)
            {
            }
            catch (LantavoPathException)
            {
            }
            catch (LantavoIOException)
            {
            }
            // Any of the caught file system errors yields null instead of an exception.
            return null;
        }

        /// <summary>
        /// Get children of a given mailbox object (eg. a folder)
        /// </summary>
        /// <param name="mailboxObject">File system object</param>
        /// <returns>List of children</returns> 
        public IEnumerable<MidaNorObject> GetChildren(MidaNorObject mailboxObject)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException("Module isn't initialized.");
            }
            if (mailboxObject == null)
            {
                throw new ArgumentNullException("mailboxObject");
            }
            var children = new List<MidaNorObject>();
            // A file has no children, so it yields an empty list. For a folder, subdirectories
            // come before files.
            if (!mailboxObject.IsFile)
            {
                children = GetChildren(mailboxObject.FullPath);
            }
            return children;
        }

        /// <summary>
        /// Checks for file destination path output folder and file name availability
        /// MidaNorTestPathObject must have the following properties set before calling this method: IsChild, FileDestinationFolder, FileName, NamingSchema, OutputFileTypeExtension
        /// </summary>
        /// <param name="testPathObject">A MidaNorTestPathObject that contains the reqired information for path checking</param>
        /// <returns>Returns a Tuple (bool, string, string, string, int) containing if the folderpath+filename exists (true or false), the file name with extension used when the path doesn't exist,
        /// the folder path used when the path doesn't exist, the used naming schema and the used counter, the last two can be different from the MidaNorTestPathObject because the naming schema and the counter can change</returns>
        public Tuple<bool, string, string, string, int> TestPath(MidaNorTestPathObject testPathObject)
        {
            if (testPathObject == null)
            {
                throw new ArgumentNullException("testPathObject");
            }

            // The private overload throws ArgumentException for a null or blank
            // FileDestinationFolder, and InvalidOperationException before Initialize.
            var children = GetChildren(testPathObject.FileDestinationFolder);
            //Checking if a file with the same path and name already exists. Directories have a suffix that needs to be removed.
            var result = CheckIfPathExists(testPathObject, children);
            return new Tuple<bool, string, string, string, int>(result.Item1, result.Item2, result.Item3, result.Item4, result.Item5);
        }

        private Tuple<bool, string, string, string, int> CheckIfPathExists(MidaNorTestPathObject testPathObject, IEnumerable<MidaNorObject> children)
        {
            // Set the default values
            MidaNorObject childMailbox = null;
            // The counter starts at the mailbox's NamingSchemaCounter and is reset to 1 when the
            // schema is replaced below.
            int namingSchemaCounter = MailboxInfo.NamingSchemaCounter;
            string defaultExtension = testPathObject.OutputFileTypeExtension;
            if (defaultExtension == null)
            {
                LantavoTracer.TraceError("DefaultExtension not set in FileFormat. Using String.Empty.");
            }
            // A missing extension leaves a trailing dot: "scan" becomes "scan.".
            var fileNameWithExtension = testPathObject.FileName + '.' + (defaultExtension ?? string.Empty);
            var isPathOccupied = false;
            var updatedFileName = testPathObject.FileName;
            var updatedNamingSchema = testPathObject.NamingSchema;
            var updatedMailboxPath = string.Empty;
            var updatedMailboxFolderPath = string.Empty;
            try
            {
                var tempUsbPath = fileNameWithExtension.TrimStart("\\".ToCharArray());
                // Built from the originally requested name with leading backslashes trimmed, e.g.
                // "\scan.pdf" becomes "USB\scan.pdf". On failure it stays empty.
                updatedMailboxPath = Path.Combine("USB", tempUsbPath);
            }
            catch (ArgumentNullException ane)
            {
                LantavoTracer.TraceException(ane, "Can't create file path out of these values: {0}; {1}; {2}",
                                         GetRoot()?.DisplayFullPath ?? string.Empty,
                                         testPathObject.FileDestinationFolder, fileNameWithExtension);
            }
            catch (ArgumentException ae)
            {
                LantavoTracer.TraceException(ae, "Can't create file path out of these values: {0}; {1}; {2}",
                                         GetRoot()?.DisplayFullPath ?? string.Empty,
                                         testPathObject.FileDestinationFolder, fileNameWithExtension);
            }
            var expandedNamingSchema = MidaNorInfo.CheckOrCreateValidNamingSchema(testPathObject.NamingSchema);
            // A schema rewritten by CheckOrCreateValidNamingSchema restarts numbering at 1.
            if (!string.Equals(expandedNamingSchema, updatedNamingSchema))
            {
                updatedNamingSchema = expandedNamingSchema;
                namingSchemaCounter = 1;
            }
            do
            {
                // Name clashes are matched case-insensitively against DisplayName, which is the
                // plain name for both files and folders.
                childMailbox =
                    children.FirstOrDefault(
                        x => string.Equals(x.DisplayName, fileNameWithExtension, StringComparison.InvariantCultureIgnoreCase));
                if (childMailbox != null)
                {
                    isPathOccupied = true;
                    // Each clash expands the schema with the current counter and then advances it.
                    // The loop ends only when an expanded name is free.
                    var fileNameExpandedResult = MidaNorInfo.ExpandNamingSchema(updatedNamingSchema, namingSchemaCounter);
                    updatedFileName = fileNameExpandedResult.Item1;
                    if (!string.IsNullOrEmpty(fileNameExpandedResult.Item2))
                    {
                        LantavoTracer.TraceInfo("Updated naming schema from {0} to {1}", updatedNamingSchema,
                                            fileNameExpandedResult.Item2);
                        updatedNamingSchema = fileNameExpandedResult.Item2;
                    }
                    fileNameWithExtension = updatedFileName + '.' + (defaultExtension ?? string.Empty);
                    namingSchemaCounter = namingSchemaCounter + 1;
                }
            }
            while (childMailbox != null);

            updatedMailboxFolderPath = Path.Combine("USB", fileNameWithExtension);
            // Item2 is the USB path of the free name and Item3 that of the requested name. Both,
            // and the schema, are empty when the name was free. Counter example: starting at 3,
            // with the requested name and the name for 3 taken and the name for 4 free, the
            // counter ends at 5 and 4 is returned. When the name was free, the start value is
            // returned unchanged.
            return new Tuple<bool, string, string, string, int>(isPathOccupied,
                                                                    isPathOccupied ? updatedMailboxFolderPath : string.Empty,
                                                                    isPathOccupied ? updatedMailboxPath : string.Empty,
                                                                    isPathOccupied ? updatedNamingSchema : string.Empty,
                                                                    isPathOccupied ? namingSchemaCounter - 1 : namingSchemaCounter);
        }

        #endregion

        /// <summary>
        /// Get all children of mailbox object which is a folder
        /// </summary>
        /// <param name="folderPath">Path to folder</param>
        /// <returns>List of children mailbox objects</returns>
        private List<MidaNorObject> GetChildren(string folderPath)
        {
            var children = new List<MidaNorObject>();
            // Directories are listed before files.
            children.AddRange(GetDirectories(folderPath));
            children.AddRange(GetFiles(folderPath));
            return children;
        }

        /// <summary>
        /// Returns a list of MidaNorObject that represents the files within a mailbox object that represents a directory.
        /// </summary>
        /// <param name="mailboxObject">Represents a directory.</param>
        /// <returns>A list of MidaNorObject representing files.</returns>
        private IEnumerable<MidaNorObject> GetFiles(MidaNorObject mailboxObject)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException("Module isn't initialized.");
            }
            if (mailboxObject == null)
            {
                throw new ArgumentNullException("mailboxObject");
            }
            return GetFiles(mailboxObject.FullPath);
        }

        /// <summary>
        /// Returns a list of MidaNorObject that represents the files within a folder that the folderPath parameter represents.
        /// </summary>
        /// <param name="folderPath">Represents a directory</param>
        /// <returns>A list of MidaNorObject</returns>
        private IEnumerable<MidaNorObject> GetFiles(string folderPath)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException("Module isn't initialized.");
            }
            // A null path throws ArgumentException, not ArgumentNullException.
            if (folderPath == null)
            {
                throw new ArgumentException("folderPath");
            }
            var files = new List<MidaNorObject>();
            try
            {
                var directory = _fileSystemFactory.CreateDirectoryInfo(folderPath);
                // For files, FullPath serves as both path and display path; DisplayName is the
                // bare name.
                files.AddRange(from x in directory.GetFiles() select new MidaNorObject(_mailboxInfo.Id, x.FullPath, x.Size, x.FullPath, true, false, x.Timestamp, x.Name));
            }
            catch (ArgumentNullException)
            {
            }
            catch (LantavoAccessException)
            {
            }
            catch (LantavoPathException)
            {
            }
            catch (LantavoIOException)
            {
            }
            // Any of the caught errors leaves the list empty rather than partial, since AddRange
            // is never reached.
            return files;
        }

        /// <summary>
        /// Returns a list of MidaNorObject that represents the directories within a mailbox object that represents a directory.
        /// If the mailboxObject isn't a directory this method returns an empty list.
        /// </summary>
        /// <param name="mailboxObject">Represents a directory.</param>
        /// <returns>A list of MidaNorObject representing directories.</returns>
        private IEnumerable<MidaNorObject> GetDirectories(MidaNorObject mailboxObject)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException("Module isn't initialized.");
            }
            if (mailboxObject == null)
            {
                throw new ArgumentNullException("mailboxObject");
            }
            return GetDirectories(mailboxObject.FullPath);
        }

        /// <summary>
        /// Returns a list of MidaNorObject that represents the directories within a folder that the folderPath parameter represents.
        /// </summary>
        /// <param name="folderPath">Represents a directory.</param>
        /// <returns>A list of MidaNorObject.</returns>
        private IEnumerable<MidaNorObject> GetDirectories(string folderPath)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException("Module isn't initialized.");
            }
            // The check runs before the try block, so a blank path throws instead of returning an
            // empty list.
            if (string.IsNullOrWhiteSpace(folderPath))
            {
                throw new ArgumentException("folderPath");
            }
            var directories = new List<MidaNorObject>();
            try
            {
                var directoryInfos = _fileSystemFactory.CreateDirectoryInfo(folderPath).GetDirectories();

                var realDirectories = new List<ILantavoDirectoryInfo>();

                foreach (var iLantavoDirectoryInfo in directoryInfos)
                {
                    try
                    {
                        // Each subdirectory is probed by listing it. Those that throw
                        // LantavoAccessException are left out, so folders that cannot be opened never
                        // appear. Any other probe error reaches the outer catch and empties the
                        // whole result.
                        iLantavoDirectoryInfo.GetDirectories();
                        realDirectories.Add(iLantavoDirectoryInfo);
                    }
                    catch (LantavoAccessException)
                    {
                        // Adding this information to a tracer makes no sense because it happens so often that it could be annoying!
                    }
                }

                directories.AddRange(from x in realDirectories select new MidaNorObject(_mailboxInfo.Id, x.FullName, 0, x.FullName, false, false, null, x.Name));
            }
            catch (ArgumentNullException)
            {
            }
            catch (LantavoAccessException)
            {
            }
            catch (LantavoPathException)
            {
            }
            catch (LantavoIOException)
            {
            }
            return directories;
        }

        #region INotifyPropertyChanged
        /// <summary>
        /// PropertyChanged event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            LantavoNewToolsPortable.Raise(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }

    #endregion
}

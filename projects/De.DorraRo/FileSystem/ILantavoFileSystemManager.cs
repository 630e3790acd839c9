using System;
using System.Collections.ObjectModel;

namespace De.DorraRo.FileSystem
{
    /// <summary>
    /// The removable storage devices of the client machine and the mailbox modules on local folders.
    /// </summary>
    public interface ILantavoFileSystemManager
    {
        /// <summary>
        /// The root directories of the removable storage devices.
        /// </summary>
        ObservableCollection<ILantavoDirectoryInfo> RemovableStorageDevices { get; }

        /// <summary>
        /// Starts watching the devices.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Creates the initialized module of a local mailbox.
        /// </summary>
        IMidaNorModule CreateMailboxModule(MidaNorInfo mailboxInfo);

        /// <summary>
        /// Raised when a device came or went.
        /// </summary>
        event EventHandler DevicesChanged;
    }
}

/*
 * Adapts a System.IO FileInfo to the ILantavoFileInfo interfaces. Each property and method
 * forwards to the wrapped FileInfo, and most of them catch security, access and path exceptions
 * and rethrow them as LantavoAccessException or LantavoPathException built from the caught
 * exception. Every constructor ends in LantavoFileInfoConstructor, which stores the FileInfo, the
 * fingerprint and the fixed MailboxId. Exists, Size, Attributes and Timestamp read state that
 * FileInfo caches, so Refresh is needed to see changes made elsewhere. Stream methods return a
 * LantavoFileStreamWrapper around the opened FileStream, which the caller has to dispose.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using De.Lantavo.Exceptions;

namespace De.DorraRo.FileSystem
{
    /// <summary>
    /// Wraps one FileInfo and turns the access and path exceptions it raises into
    /// LantavoAccessException or LantavoPathException, so callers catch only the application's
    /// own types.
    /// </summary>
    public sealed class LantavoFileInfo : ILantavoFileInfo, ILantavoFileInfoBasic
    {
        /// <summary>
        /// Set once by LantavoFileInfoConstructor and never null afterwards; both public
        /// constructor paths reject a null argument before it is assigned.
        /// </summary>
        private FileInfo _fileInfo;

        #region ILantavoFileInfo members
        /// <summary>
        /// Set to the same constant for every instance by LantavoFileInfoConstructor; the private
        /// setter keeps callers from changing it.
        /// </summary>
        public int MailboxId { get; private set; }
        
        /// <summary>
        /// A security failure while reading FullName becomes LantavoAccessException, and a path
        /// that is too long becomes LantavoPathException.
        /// </summary>
        public string FullPath {
            get 
            {
                try
                {
                    return _fileInfo.FullName;
                }
                catch (System.Security.SecurityException e)
                {
                    throw new LantavoAccessException(e);
                }
                catch (PathTooLongException e)
                {
                    throw new LantavoPathException(e);
                }
            }
        }

        /// <summary>
        /// Same string as FullPath, so it raises the same Lantavo exceptions.
        /// </summary>
        public string DisplayFullPath
        {
            get { return FullPath; }
        }

        /// <summary>
        /// Takes the last segment of the full path, so "C:\data\b.txt" gives "b.txt"; it can raise
        /// the same Lantavo exceptions as FullPath.
        /// </summary>
        public string DisplayName
        {
            get { return Path.GetFileName(DisplayFullPath); }
        }


        public long Size
        {
            get
            {
                // Not wrapped: a missing file or a directory path raises the framework's own
                // exception here rather than a Lantavo one.
                return _fileInfo.Length;
            }
        }

        /// <summary>
        /// Only stored here: it comes from the constructor, is null for the overloads without a
        /// fingerprint, and is never computed or compared with the file's content by this class.
        /// </summary>
        public string Fingerprint { get; set; }

        /// <summary>
        /// Reads FileInfo's cached state, so it can stay stale after the file is created or deleted
        /// elsewhere until Refresh is called; a path naming a directory gives false.
        /// </summary>
        public bool Exists
        {
            get { return _fileInfo.Exists; }
        }

        /// <summary>
        /// Includes the leading dot, so "b.txt" gives ".txt"; a name without an extension gives an
        /// empty string.
        /// </summary>
        public string Extension
        {
            get { return _fileInfo.Extension; }
        }

        /// <summary>
        /// The setter sets or clears the ReadOnly attribute on disk; denied access in either
        /// direction becomes LantavoAccessException.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                try
                {
                    return _fileInfo.IsReadOnly;
                }
                catch (System.UnauthorizedAccessException e)
                {
                    throw new LantavoAccessException(e);
                }
            }
            set
            {
                try
                {
                    _fileInfo.IsReadOnly = value;
                }
                catch (System.UnauthorizedAccessException e)
                {
                    throw new LantavoAccessException(e);
                }
            }
        }

        public string Name
        {
            get { return _fileInfo.Name; }
        }

        /// <summary>
        /// Returns a plain DirectoryInfo, not a Lantavo wrapper, so later calls on it raise
        /// framework exceptions.
        /// </summary>
        public DirectoryInfo Directory
        {
            get
            {
                try
                {
                    return _fileInfo.Directory;
                }
                catch (System.Security.SecurityException e)
                {
                    throw new LantavoAccessException(e);
                }
                catch (DirectoryNotFoundException e)
                {
                    throw new LantavoPathException(e);
                }
            }
        }

        /// <summary>
        /// The getter always yields a value (the local last-write time), never null. The setter
        /// rejects null with ArgumentNullException and writes the new time to the file at once,
        /// without exception conversion.
        /// </summary>
        public DateTime? Timestamp {
            get
            {
                return _fileInfo.LastWriteTime;
            }
            set
            {
                if (value == null) throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => value));
                if (value != null) _fileInfo.LastWriteTime = value.Value;
            }
        }

        /// <summary>
        /// Gives the parent directory as a string, where Directory gives an object.
        /// </summary>
        public string DirectoryName
        {
            get
            {
                try
                {
                    return _fileInfo.DirectoryName;
                }
                catch (PathTooLongException e)
                {
                    throw new LantavoPathException(e);
                }
                catch (System.Security.SecurityException e)
                {
                    throw new LantavoAccessException(e);
                }
            }
        }

        /// <summary>
        /// Both an ArgumentException and a missing directory map to LantavoPathException, in the
        /// getter and in the setter.
        /// </summary>
        public FileAttributes Attributes
        {
            get
            {
                try
                {
                    return _fileInfo.Attributes;
                }
                catch (System.Security.SecurityException e)
                {
                    throw new LantavoAccessException(e);
                }
                catch (ArgumentException e)
                {
                    throw new LantavoPathException(e);
                }
                catch (DirectoryNotFoundException e)
                {
                    throw new LantavoPathException(e);
                }
            }
            set
            {
                try
                {
                    _fileInfo.Attributes = value;
                }
                catch (System.Security.SecurityException e)
                {
                    throw new LantavoAccessException(e);
                }
                catch (ArgumentException e)
                {
                    throw new LantavoPathException(e);
                }
                catch (DirectoryNotFoundException e)
                {
                    throw new LantavoPathException(e);
                }

            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Chains with a null fingerprint.
        /// </summary>
        [LantavoTraceEntryExit]
        public LantavoFileInfo(string fileName) : this(fileName, null)
        {
        }

        /// <summary>
        /// The null check comes first because ArgumentNullException derives from ArgumentException;
        /// without it, a null name would reach the ArgumentException catch below and surface as
        /// LantavoPathException.
        /// </summary>
        [LantavoTraceEntryExit]
        public LantavoFileInfo(string fileName, string fingerprint)
        {
            if (fileName == null) throw new ArgumentNullException("fileName");
            
            FileInfo fileInfo;

            //constructing a FileInfo object is what
            //may raise exceptions
            try
            {
                fileInfo = new FileInfo(fileName);
            }
            catch (System.Security.SecurityException e)
            {
                throw new LantavoAccessException(e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new LantavoAccessException(e);
            }
            catch (ArgumentException e)
            {
                throw new LantavoPathException(e);
            }
            catch (PathTooLongException e)
            {
                throw new LantavoPathException(e);
            }
            catch (NotSupportedException e)
            {
                throw new LantavoPathException(e);
            }


            // Only reached after FileInfo construction succeeded, so _fileInfo is never left null
            // or unset.
            LantavoFileInfoConstructor(fileInfo, fingerprint);
        }

        /// <summary>
        /// Wraps an existing FileInfo without building a new one from a path, so no path exceptions
        /// are converted here.
        /// </summary>
        [LantavoTraceEntryExit]
        public LantavoFileInfo(FileInfo fileInfo) : this(fileInfo, null)
        {
        }


        [LantavoTraceEntryExit]
        public LantavoFileInfo(FileInfo fileInfo, string fingerprint)
        {
            if (fileInfo == null) throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => fileInfo));
            LantavoFileInfoConstructor(fileInfo, fingerprint);
        }


        /// <summary>
        /// Shared tail of every constructor.
        /// </summary>
        private void LantavoFileInfoConstructor(FileInfo fileInfo, string fingerprint)
        {
            _fileInfo = fileInfo;
            MailboxId = 5;
            Fingerprint = fingerprint;
        }
        #endregion


        #region ILantavoFileInfo methods

        /// <summary>
        /// FileInfo.Delete does not throw when the file is already missing, so deleting twice
        /// succeeds.
        /// </summary>
        public void Delete()
        {
            try
            {
                _fileInfo.Delete();
            }
            catch (System.Security.SecurityException e)
            {//raised if we don't have read access
                throw new LantavoAccessException(e);

            }
            catch (UnauthorizedAccessException e)
            {//raised if we don't have write access - or the file is readonly
                throw new LantavoAccessException(e);
            }
        }

        /// <summary>
        /// Re-reads the file's state from disk, so that Exists, Size, Attributes, IsReadOnly and
        /// Timestamp reflect changes made after they were first read.
        /// </summary>
        public void Refresh()
        {
            _fileInfo.Refresh();
        }

        /// <summary>
        /// The Lantavo mode, access and share values are turned into their System.IO equivalents
        /// before the stream is opened; a missing file in an existing directory raises
        /// FileNotFoundException, which is not wrapped.
        /// </summary>
        public ILantavoFileStreamWrapper Open(LantavoFileMode mode, LantavoFileAccess access,
                                          LantavoFileShare share)
        {
            try
            {
                return
                    new LantavoFileStreamWrapper(_fileInfo.Open(mode.Convert(),
                                                            access.Convert(),
                                                            share.Convert()));
            }
            catch (System.Security.SecurityException e)
            {
                throw new LantavoAccessException(e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new LantavoAccessException(e);
            }
            catch (ArgumentException e)
            {
                throw new LantavoPathException(e);
            }
            catch (DirectoryNotFoundException e)
            {
                throw new LantavoPathException(e);
            }
        }


        /// <summary>
        /// Returns a new wrapper for the copy, while this instance keeps pointing at the source.
        /// The copy's Fingerprint is null, because the FileInfo overload passes none. With
        /// overwrite false and an existing destination, the IOException is not converted.
        /// </summary>
        public ILantavoFileInfo CopyTo(string destinationFileName, bool overwrite)
        {
            // Checked before the try so that ArgumentNullException is not caught by the
            // ArgumentException handler and turned into LantavoPathException.
            if (destinationFileName == null)
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => destinationFileName));
            try
            {
                return new LantavoFileInfo(_fileInfo.CopyTo(destinationFileName, overwrite));
            }
            catch (System.Security.SecurityException e)
            {
                throw new LantavoAccessException(e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new LantavoAccessException(e);
            }
            catch (ArgumentException e)
            {
                throw new LantavoPathException(e);
            }
            catch (PathTooLongException e)
            {
                throw new LantavoPathException(e);
            }
            catch (NotSupportedException e)
            {
                throw new LantavoPathException(e);
            }
            catch (DirectoryNotFoundException e)
            {
                throw new LantavoPathException(e);
            }
        }


        /// <summary>
        /// use only with using so the stream gets closed!
        /// </summary>
        /// <returns></returns>
        public ILantavoFileStreamWrapper Create()
        {
            // Creates the file, or cuts an existing one to zero length; failures pass through
            // unconverted.
            return new LantavoFileStreamWrapper(_fileInfo.Create());
        }

        /// <summary>
        /// After a successful move this FileInfo refers to the destination, so FullPath, Name and
        /// DirectoryName report the new location.
        /// </summary>
        public void MoveTo(string destinationFileName)
        {
            // Checked before the try for the same reason as in CopyTo.
            if (destinationFileName == null)
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => destinationFileName));

            try
            {
                _fileInfo.MoveTo(destinationFileName);
            }
            catch (System.Security.SecurityException e)
            {
                throw new LantavoAccessException(e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new LantavoAccessException(e);
            }
            catch (ArgumentException e)
            {
                throw new LantavoPathException(e);
            }
            catch (PathTooLongException e)
            {
                throw new LantavoPathException(e);
            }
            catch (NotSupportedException e)
            {
                throw new LantavoPathException(e);
            }
        }


        /// <summary>
        /// use only with using so the stream gets closed!
        /// </summary>
        /// <returns></returns>
        public ILantavoFileStreamWrapper OpenRead()
        {
            try
            {
                // Opens for reading and shares read access only, so other handles can read the
                // file but not write it while the stream is open.
                return new LantavoFileStreamWrapper(_fileInfo.OpenRead());
            }
            catch (UnauthorizedAccessException e)
            {
                throw new LantavoAccessException(e);
            }
        }

        /// <summary>
        /// Opens an existing file or creates it, without truncating: writing 4 bytes into a 10-byte
        /// file leaves its length at 10, and bytes 5 to 10 unchanged.
        /// </summary>
        public ILantavoFileStreamWrapper OpenWrite()
        {
            try
            {
                return new LantavoFileStreamWrapper(_fileInfo.OpenWrite());
            }
            catch (UnauthorizedAccessException e)
            {
                throw new LantavoAccessException(e);
            }
        }

        #endregion

    }
}

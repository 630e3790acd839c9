namespace De.DorraRo.FileSystem
{
  using System;
  using System.IO;
  using System.Linq;
  using System.Security;
  using De.DorraRo.Exceptions;
  using De.Lantavo.Exceptions;

  /// <summary>
  /// Provides properties and instance methods for the <see cref="LantavoDirectoryInfo"/> class.
  /// </summary>
  public sealed class LantavoDirectoryInfo : ILantavoDirectoryInfo
  {
    /// <summary>
    /// Every member delegates to this DirectoryInfo and translates its exceptions into
    /// LantavoAccessException, LantavoPathException or LantavoIOException.
    /// </summary>
    private readonly DirectoryInfo _directoryInfo;

    #region [#] Properties

    /// <summary>
    /// Gets a value indicating whether the directory exists.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if the directory exists; otherwise, <c>false</c>.
    /// </returns>
    public bool Exists
    {
      get { return _directoryInfo.Exists; }
    }

    /// <summary>
    /// Gets the full path of the directory.
    /// </summary>
    public string FullName
    {
      get { return _directoryInfo.FullName; }
    }

    /// <summary>
    /// Gets the name of this instance.
    /// </summary>
    public string Name
    {
      get { return _directoryInfo.Name; }
    }

    /// <summary>
    /// Gets an object representing the parent directory of the directory.
    /// </summary>
    public ILantavoDirectoryInfo Parent
    {
      get 
      {
        // The root of a volume has no parent, so null is passed on instead of being wrapped.
        if (null == _directoryInfo.Parent)
        {
          return null;
        }

        return new LantavoDirectoryInfo(_directoryInfo.Parent);
      }
    }

    /// <summary>
    /// Gets an object representing the root.
    /// </summary>
    public ILantavoDirectoryInfo Root
    {
      get { return new LantavoDirectoryInfo(_directoryInfo.Root); }
    }

    #endregion

    #region [#] Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="LantavoDirectoryInfo"/> class.
    /// </summary>
    /// <param name="path">A path for this <see cref="ILantavoDirectoryInfo"/>.</param>
    /// <exception cref="ArgumentNullException"><paramref name="path"/> is null.</exception>
    /// <exception cref="LantavoAccessException">The caller does not have the required permission.</exception>
    /// <exception cref="LantavoIOException">An I/O error occurred.</exception>
    /// <exception cref="LantavoPathException"><paramref name="path"/> is invalid or too long.</exception>
    [LantavoTraceEntryExit]
    public LantavoDirectoryInfo(string path)
    {
      if (null == path)
      {
        throw new ArgumentNullException("path");
      }

      try
      {
        // No disk access happens here, only path validation. A missing folder is not an error
        // until a member such as GetDirectories or Delete touches it.
        _directoryInfo = new DirectoryInfo(path);
      }
      catch (SecurityException ex)
      {
        throw new LantavoAccessException(ex);
      }
      catch (ArgumentException ex)
      {
        throw new LantavoPathException(ex);
      }
      catch (PathTooLongException ex)
      {
        // This catch must stay above the IOException catch because PathTooLongException derives
        // from IOException. The reverse order does not compile.
        throw new LantavoPathException(ex);
      }
      catch (IOException ex)
      {
        throw new LantavoIOException(ex);
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LantavoDirectoryInfo"/> class.
    /// </summary>
    /// <param name="directoryInfo">A <see cref="DirectoryInfo"/> object.</param>
    /// <exception cref="ArgumentNullException"><paramref name="directoryInfo"/> is null.</exception>
    [LantavoTraceEntryExit]
    public LantavoDirectoryInfo(DirectoryInfo directoryInfo)
    {
      if (null == directoryInfo)
      {
        throw new ArgumentNullException("directoryInfo");
      }

      _directoryInfo = directoryInfo;
    }

    #endregion

    #region [#] GetDirectories

    /// <summary>
    /// Returns the subdirectories of the directory.
    /// </summary>
    /// <returns>
    /// ILantavoDirectoryInfo objects representing the subdirectories of the directory.
    /// </returns>
    /// <exception cref="LantavoPathException">
    /// The path encapsulated in this <see cref="LantavoDirectoryInfo"/> is invalid (for example, it is
    /// on an unmapped drive).
    /// </exception>
    /// <exception cref="LantavoAccessException">The caller does not have the required permission.</exception>
    /// <exception cref="LantavoIOException">An I/O error occurred.</exception>
    public ILantavoDirectoryInfo[] GetDirectories()
    {
      try
      {
        // Convert DirectoryInfo to LantavoDirectoryInfo.
        return _directoryInfo.GetDirectories()
          .Select(dir => new LantavoDirectoryInfo(dir))
          .ToArray();
      }
      catch (DirectoryNotFoundException ex)
      {
        // DirectoryNotFoundException also derives from IOException. It is caught first so that a
        // missing or unmapped folder becomes a path error rather than an I/O error.
        throw new LantavoPathException(ex);
      }
      catch (SecurityException ex)
      {
        throw new LantavoAccessException(ex);
      }
      catch (UnauthorizedAccessException ex)
      {
        throw new LantavoAccessException(ex);
      }
      catch (IOException ex)
      {
        throw new LantavoIOException(ex);
      }
    }

    /// <summary>
    /// Returns a file list from the current directory.
    /// </summary>
    /// <returns>
    /// ILantavoFileInfo objects representing the files in the directory.
    /// </returns>
    /// <exception cref="LantavoPathException">
    /// The path encapsulated in this <see cref="LantavoDirectoryInfo"/> is invalid (for example, it is
    /// on an unmapped drive).
    /// </exception>
    /// <exception cref="LantavoAccessException">The caller does not have the required permission.</exception>
    /// <exception cref="LantavoIOException">An I/O error occurred.</exception>
    public ILantavoFileInfo[] GetFiles()
    {
      try
      {
        // Convert FileInfo to LantavoFileInfo.
        return _directoryInfo.GetFiles()
          .Select(file => new LantavoFileInfo(file))
          .ToArray();
      }
      catch (DirectoryNotFoundException ex)
      {
        throw new LantavoPathException(ex);
      }
      catch (IOException ex)
      {
        throw new LantavoIOException(ex);
      }
      catch (UnauthorizedAccessException ex)
      {
        throw new LantavoAccessException(ex);
      }
    }
    #endregion

    /// <summary>
    /// Creates a directory.
    /// </summary>
    /// <exception cref="LantavoIOException">Directory could not be created.</exception>
    public void Create()
    {
      try
      {
        _directoryInfo.Create();
      }
      catch (IOException ex)
      {
        throw new LantavoIOException(ex);
      }
    }

    /// <summary>
    /// Removes all files and subdirectories from the directory. The directory itself is not removed.
    /// </summary>
    /// <param name="useSecureFileShredding">
    /// <c>true</c> to overwrite files being deleted multiple times (secure file shredding);
    /// otherwise <c>false</c>.
    /// </param>
    /// <returns><c>true</c> if the operation succeeded, <c>false</c> otherwise</returns>
    public bool DeleteContent(bool useSecureFileShredding)
    {
      // With deleteFolder false, subdirectories are emptied but left in place, and this directory
      // stays too.
      return DeleteContent(useSecureFileShredding, false);
    }

    /// <summary>
    /// Removes all files
    /// and subdirectories from this directory. The directory itself can also be removed.
    /// </summary>
    /// <param name="useSecureFileShredding">
    /// <c>true</c> to overwrite files being deleted multiple times (secure file shredding);
    /// otherwise <c>false</c>.
    /// </param>
    /// <param name="deleteFolder">
    /// True means, the directory itself will be removed too.
    /// </param>
    /// <returns>
    /// <c>true</c> if the operation succeeded, <c>false</c> otherwise
    /// </returns>
    public bool DeleteContent(bool useSecureFileShredding, bool deleteFolder)
    {
      // casualty records any failure. Processing goes on past a failure so as much as possible is
      // removed, and the return value is its negation.
      bool casualty = false;

      // Subdirectories are handled before files. An error while listing them ends only this loop;
      // the files below are still processed.
      try
      {
        // Process directories recursively.
        foreach (ILantavoDirectoryInfo dir in GetDirectories())
        {
          // Clear files first in order to avoid most problems, which could happen later.
          // Recursive deletion of contents
          if (!dir.DeleteContent(useSecureFileShredding, false))
          {
            casualty = true;
          }
          else
          {
            if (deleteFolder)
            {
              try
              {
                dir.Delete();
              }
              catch (LantavoPathException)
              {
                // Continue even in the case of an error within a subdirectory.
                casualty = true;
              }
              catch (LantavoAccessException)
              {
                // Continue even in the case of an error within a subdirectory.
                casualty = true;
              }
              catch (LantavoIOException)
              {
                // Continue even in the case of an error within a subdirectory.
                casualty = true;
              }
            }
          }
        }
      }
      catch (LantavoPathException)
      {
        // Continue even in the case of an error within a subdirectory.
        casualty = true;
      }
      catch (LantavoAccessException)
      {
        // Continue even in the case of an error within a subdirectory.
        casualty = true;
      }
      catch (LantavoIOException)
      {
        // Continue even in the case of an error within a subdirectory.
        casualty = true;
      }
      
      try
      {
        // filesDeleted becomes true when any file fails to delete, and this keeps the directory
        // itself from being removed.
        bool filesDeleted = false;

        // Process files.
        foreach (FileInfo file in _directoryInfo.GetFiles())
        {
          try
          {
            // Each file is deleted on its own, so one failing file does not stop the others.
            LantavoNewTools.SecureOrNormalDeleteFile(file, useSecureFileShredding);
          }
          catch (LantavoOperationFailedException)
          {
            // Continue even in the case of an error within a file.
            filesDeleted = true;
          }
        }

        // Delete files and directories at the end in order to avoid most problems, which could happen.
        if (!filesDeleted)
        {
          // Removal comes last because Delete() refuses a non-empty directory. A failed
          // subdirectory does not block this attempt; the attempt then fails and is recorded.
          if (deleteFolder)
          {
            try
            {
              Delete();
            }
            catch (LantavoPathException)
            {
              casualty = true;
            }
            catch (LantavoAccessException)
            {
              casualty = true;
            }
            catch (LantavoIOException)
            {
              casualty = true;
            }
          }
        }
        else
        {
          // Continue even in the case of an error within a file.
          casualty = true;
        }
      }
      catch (DirectoryNotFoundException)
      {
        // Continue even in the case of an error within a file.
        casualty = true;
      }
      
      // For an empty directory there is nothing to fail, so true is returned, and with
      // deleteFolder the directory itself is removed.
      return !casualty;
    }

    /// <summary>
    /// Performs the same function as the <see cref="Delete()"/> method,  
    /// but also provides the option to delete all files and subdirectories in a directory.
    /// </summary>
    /// <param name="recursive">
    /// true to delete this directory, its subdirectories, and all files; otherwise, false.
    /// </param>
    /// <exception cref="LantavoAccessException">
    /// The caller requests for removal of a directory to which it does not have sufficient access.
    /// </exception>
    /// <exception cref="LantavoPathException">
    /// The directory does not exist.
    /// </exception>
    /// <exception cref="LantavoIOException">
    /// The directory contains an open file, is not empty or is the current working directory.
    /// </exception>
    public void Delete(bool recursive)
    {
      try
      {
        // With recursive false this behaves like Delete() and fails on a non-empty directory.
        _directoryInfo.Delete(recursive);
      }
      catch (UnauthorizedAccessException ex)
      {
        throw new LantavoAccessException(ex);
      }
      catch (DirectoryNotFoundException ex)
      {
        throw new LantavoPathException(ex);
      }
      catch (IOException ex)
      {
        throw new LantavoIOException(ex);
      }
      catch (SecurityException ex)
      {
        throw new LantavoAccessException(ex);
      }
    }

    /// <summary>
    /// Deletes this directory.
    /// </summary>
    /// <exception cref="LantavoAccessException">
    /// The caller requests for removal of a directory to which it does not have sufficient access.
    /// </exception>
    /// <exception cref="LantavoPathException">
    /// The directory does not exist.
    /// </exception>
    /// <exception cref="LantavoIOException">
    /// The directory contains an open file, is not empty or is the current working directory.
    /// </exception>
    public void Delete()
    {
      try
      {
        // This fails with LantavoIOException while the directory still holds files or
        // subdirectories.
        _directoryInfo.Delete();
      }
      catch (UnauthorizedAccessException ex)
      {
        throw new LantavoAccessException(ex);
      }
      catch (DirectoryNotFoundException ex)
      {
        throw new LantavoPathException(ex);
      }
      catch (IOException ex)
      {
        throw new LantavoIOException(ex);
      }
      catch (SecurityException ex)
      {
        throw new LantavoAccessException(ex);
      }
    }
  }
}

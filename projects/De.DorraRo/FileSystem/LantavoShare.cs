namespace De.DorraRo.FileSystem
{
  using System;
  using System.Globalization;
  using System.IO;
  using System.Security;

  /// <summary>
  /// Contains share properties.
  /// </summary>
  public class LantavoShare
  {
    /// <summary>
    /// Gets the server.
    /// </summary>
    public string Server { get; }

    /// <summary>
    /// Gets the share name.
    /// </summary>
    public string NetName { get; }

    /// <summary>
    /// Gets the local share path.
    /// </summary>
    public string Path { get; }

    /// <summary>
    /// Gets the share type.
    /// </summary>
    public LantavoShareType ShareType { get; }

    /// <summary>
    /// Gets the description of the share.
    /// </summary>
    public string Remark { get; }

    /// <summary>
    /// Gets a value indicating whether the share is a file system share.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is a shared file system; otherwise, <c>false</c>.
    /// </value>
    public bool IsFileSystem
    {
      // A share counts as a file system share unless it carries the Device, Ipc or Printer flag.
      // These checks run before the Special check, so those flags always win over Special.
      get
      {
        // STYPE_DEVICE
        if ((ShareType & LantavoShareType.Device) != 0)
        {
          return false;
        }

        // STYPE_IPC
        if ((ShareType & LantavoShareType.Ipc) != 0)
        {
          return false;
        }

        // STYPE_PRINTQ
        if ((ShareType & LantavoShareType.Printer) != 0)
        {
          return false;
        }

        // STYPE_SPECIAL
        if ((ShareType & LantavoShareType.Special) != 0)
        {
          // Special passes only when it is the sole flag and the share has a name. Special
          // together with any further bit returns false.
          if (LantavoShareType.Special == ShareType && !string.IsNullOrEmpty(NetName))
          {
            // A special share, but with a valid name.
            return true;
          }

          return false;
        }

        // STYPE_DISKTREE
        return true;
      }
    }

    /// <summary>
    /// Gets the UNC path of the share.
    /// </summary>
    public DirectoryInfo Root
    {
      get 
      { 
        // Non file system shares always give null. Without a server, the local Path is preferred
        // and the UNC form of this machine is the fallback. With a server, the UNC form is always
        // used.
        if (IsFileSystem)
        {
          try
          {
            if (string.IsNullOrWhiteSpace(Server))
            {
              if (string.IsNullOrWhiteSpace(Path))
              {
                return new DirectoryInfo(ToString());
              }

              return new DirectoryInfo(Path);
            }

            return new DirectoryInfo(ToString());
          }
          catch (ArgumentNullException ex)
          {
            // Invalid path values are traced and turned into null instead of being thrown, so
            // callers must check Root for null.
            LantavoTracer.TraceException(LantavoTraceLevels.Error, ex);
            return null;
          }
          catch (SecurityException ex)
          {
            LantavoTracer.TraceException(LantavoTraceLevels.Error, ex);
            return null;
          }
          catch (ArgumentException ex)
          {
            LantavoTracer.TraceException(LantavoTraceLevels.Error, ex);
            return null;
          }
          catch (PathTooLongException ex)
          {
            LantavoTracer.TraceException(LantavoTraceLevels.Error, ex);
            return null;
          }
        }

        return null;
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LantavoShare"/> class.
    /// </summary>
    /// <param name="server">The server name.</param>
    /// <param name="netName">The name of the share.</param>
    /// <param name="path">The local path of the share.</param>
    /// <param name="shareType">Type of the share.</param>
    /// <param name="remark">The description of the share.</param>
    public LantavoShare(string server, string netName, string path, LantavoShareType shareType, string remark)
    {
      if (null == netName)
      {
        throw new ArgumentNullException("netName");
      }
      if (null == path)
      {
        throw new ArgumentNullException("path");
      }

      // Handle an anomalous IPC share returned as special instead of ipc
      if (LantavoShareType.Special == shareType && "IPC$" == netName)
      {
        // Adding Ipc makes IsFileSystem return false at the Ipc check, before the Special check
        // could accept IPC$ for having a name.
        shareType |= LantavoShareType.Ipc;
      }

      Server = server;
      NetName = netName;
      Path = path;
      ShareType = shareType;
      Remark = remark;
    }

    /// <summary>
    /// Returns a <see cref="string"/> that represents the share.
    /// </summary>
    /// <returns>
    /// A <see cref="string"/> that represents the share.
    /// </returns>
    public override string ToString()
    {
      // An empty or whitespace Server means this computer, e.g. NetName "Data" on machine PC1
      // gives \\PC1\Data.
      if (string.IsNullOrWhiteSpace(Server))
      {
        try
        {
          return string.Format(CultureInfo.CurrentCulture, @"\\{0}\{1}", Environment.MachineName, NetName);
        }
        catch (InvalidOperationException)
        {
          // Environment.MachineName throws InvalidOperationException when the name cannot be read;
          // the bare share name is returned then.
          return NetName;
        }
      }

      return string.Format(CultureInfo.CurrentCulture, @"\\{0}\{1}", Server, NetName);
    }

    /// <summary>
    /// Determines whether a valid absolute path matches the share.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>
    /// <c>true</c> if a valid absolute path fits to the share; otherwise, <c>false</c>.
    /// </returns>
    public bool MatchesPath(string path)
    {
      if (!IsFileSystem)
      {
        return false;
      }

      // A blank path is accepted by any file system share.
      if (string.IsNullOrWhiteSpace(path))
      {
        return true;
      }

      // The prefix test ignores case under the current culture, so "C:\DATA\x" matches a Path of
      // "c:\data".
      return path.StartsWith(Path, StringComparison.CurrentCultureIgnoreCase);
    }
  }
}

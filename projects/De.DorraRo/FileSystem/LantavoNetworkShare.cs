namespace De.DorraRo.FileSystem
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Runtime.InteropServices;

  /// <summary>
  /// Represents a network enviroment.
  /// </summary>
  public static class LantavoNetworkShare
  {
    /// <summary>
    /// File name max length.
    /// </summary>
    private const int MAX_PATH = 260;

    /// <summary>
    /// WINERROR: Success
    /// </summary>
    private const int NERR_Success = 0;

    /// <summary>
    /// WINERROR: Access denied
    /// </summary>
    private const int ERROR_ACCESS_DENIED = 5;

    /// <summary>
    /// WINERROR: The value specified for the level parameter is invalid.
    /// </summary>
    private const int ERROR_INVALID_LEVEL = 124;

    /// <summary>
    /// WINERROR: The API return buffer is too small.
    /// May appear if there are too many shares (255+)
    /// </summary>
    private const int NERR_BufTooSmall = 2123;

    /// <summary>
    /// WINERROR: The computer name could not be added as a message alias.
    /// The name may already exist on the network.
    /// </summary>
    private const int NERR_InvalidComputer = 2351;

    /// <summary>
    /// WINERROR: Additional data is available.
    /// </summary>
    private const int ERROR_MORE_DATA = 234;

    /// <summary>
    /// The network path was either typed incorrectly, does not exist, or the network provider is not currently available.
    /// </summary>
    private const int ERROR_BAD_NETPATH = 53;

    /// <summary>
    /// Default host name.
    /// </summary>
    private const string _localhost = "localhost";

    /// <summary>
    /// Enumerates the network shares.
    /// </summary>
    /// <param name="hostName">Name of the computer to enumerate. Empty as default.</param>
    /// <returns>
    /// A result containing a collection of <see cref="LantavoShare"/> or a <see cref="LantavoNetworkShareError"/>.
    /// </returns>
    public static LantavoNetworkShareResult GetNetworkShares(string hostName)
    {
      // Get the requested network shares.
      if (string.IsNullOrWhiteSpace(hostName))
      {
        // Blank input becomes "localhost" rather than null, so the server name passed below is
        // never empty and every returned share has Server set.
        hostName = _localhost;
      }

      return EnumerateShares(hostName);
    }

#region [#]##########################[#][ EnumerateShares ]####################################[#]

    /// <summary>
    /// Enumerates the shares available on <paramref name="server">server</paramref>.
    /// </summary>
    /// <param name="server">The name of the server.</param>
    /// <returns>
    /// One of <see cref="LantavoShare"/> or <see cref="LantavoNetworkShareError"/>.
    /// </returns>
    private static LantavoNetworkShareResult EnumerateShares(string server)
    {
      if (null == server)
      {
        throw new ArgumentNullException("server");
      }

      try
      {
        // Only systems older than NT 5 get the name uppercased and prefixed with two backslashes,
        // e.g. "srv1" becomes "\\SRV1". Newer systems receive the name unchanged.
        if (!IsW2KUp())
        {
          server = server.ToUpper(CultureInfo.CurrentCulture);
          if ('\\' != server[0] || '\\' != server[1])
          {
            server = "\\\\" + server;
          }
        }

        // Non-NT platforms are reported as SystemNotSupported without calling netapi32.
        if (IsNT())
        {
          return EnumerateSharesNT(server);
        }

        LantavoTracer.TraceInfo("Windows systems below Windows XP are not supported.");
        return new LantavoNetworkShareResult(LantavoNetworkShareError.SystemNotSupported);
      }
      catch (InvalidOperationException)
      {
        // Environment.OSVersion throws InvalidOperationException when the version cannot be
        // obtained; this is reported the same way as an unsupported system.
        return new LantavoNetworkShareResult(LantavoNetworkShareError.SystemNotSupported);
      }
    }

    /// <summary>
    /// Enumerates the shares NT.
    /// </summary>
    /// <param name="server">The hostname.</param>
    /// <returns>
    /// A result containing a collection of <see cref="LantavoShare"/> or a <see cref="LantavoNetworkShareError"/>.
    /// </returns>
    private static LantavoNetworkShareResult EnumerateSharesNT(string server)
    {
      List<LantavoShare> shareList = new List<LantavoShare>();
      LantavoNetworkShareResult result = null;
      // Level 2 is tried first because it includes the local path. The level value and the struct
      // used to read the buffer must stay paired, since the struct type is chosen from level.
      int level = 2; // 2 - NativeMethods.SHARE_INFO_2
      int read, total;
      IntPtr pBufferInfo = IntPtr.Zero;

      // Enumerate the network shares by using the Win32 API NetShareEnum.
      int rc = 0;
      int resumeHandle = 0;

      try
      {
        // A preferred length of -1 (MAX_PREFERRED_LENGTH) lets the API allocate one buffer for all
        // entries, so a single call is expected to return everything and resumeHandle is not
        // reused in a loop.
        rc = NativeMethods.NetShareEnum(server, level, out pBufferInfo, -1, out read, out total, ref resumeHandle);
        // Level 2 needs administrative rights on the target. On access denied or an unsupported
        // level, the call is repeated with level 1, which returns names, types and remarks but no
        // paths.
        if (ERROR_ACCESS_DENIED == rc || ERROR_INVALID_LEVEL == rc)
        {
          level = 1; // 1 - NativeMethods.SHARE_INFO_1
          rc = NativeMethods.NetShareEnum(server, level, out pBufferInfo, -1, out read, out total, ref resumeHandle);
        }

        // After the retry, ERROR_ACCESS_DENIED or ERROR_INVALID_LEVEL below means level 1 failed
        // too.
        if (ERROR_BAD_NETPATH == rc)
        {
          result = new LantavoNetworkShareResult(LantavoNetworkShareError.HostNotFound);
        }
        else if (NERR_BufTooSmall == rc)
        {
          LantavoTracer.TraceInfo("Can't enumerate through shares, because the buffer is too small for an entry.");
          result = new LantavoNetworkShareResult(LantavoNetworkShareError.GeneralError);
        }
        else if (NERR_InvalidComputer == rc)
        {
          result = new LantavoNetworkShareResult(LantavoNetworkShareError.InvalidHostName);
        }
        else if (ERROR_MORE_DATA == rc)
        {
          // Partial results are not continued through resumeHandle, so this code counts as a
          // failure instead of returning an incomplete list.
          LantavoTracer.TraceInfo("Can't enumerate through shares, because the buffer is too small for more entires.");
          result = new LantavoNetworkShareResult(LantavoNetworkShareError.GeneralError);
        }
        else if (ERROR_ACCESS_DENIED == rc)
        {
          result = new LantavoNetworkShareResult(LantavoNetworkShareError.AccessDenied);
        }
        else if (ERROR_INVALID_LEVEL == rc)
        {
          LantavoTracer.TraceInfo("Can't enumerate through shares, because the level parameter is set to an unsupported value.");
          result = new LantavoNetworkShareResult(LantavoNetworkShareError.GeneralError);
        }
        else if (NERR_Success != rc)
        {
          LantavoTracer.TraceInfo("Can't enumerate through shares, NetShareEnum returned error code " + rc.ToString(CultureInfo.InvariantCulture) + ".");
          result = new LantavoNetworkShareResult(LantavoNetworkShareError.GeneralError);
        }

        // Success with zero entries still yields a result holding an empty list, not an error.
        if (NERR_Success == rc)
        {
          if (read > 0)
          {
            // Entries lie back to back in the buffer, so the pointer advances by the marshaled
            // size of the struct that matches the level.
            Type structType = (level == 2 ? typeof(NativeMethods.SHARE_INFO_2) : typeof(NativeMethods.SHARE_INFO_1));
            int structSize = Marshal.SizeOf(structType);
            IntPtr item = pBufferInfo;
            for (int index = 0; index < read; index++, item += structSize)
            {
              if (1 == level)
              {
                var info = (NativeMethods.SHARE_INFO_1)Marshal.PtrToStructure(item, structType);
                try
                {
                  // SHARE_INFO_1 has no path field, so these shares carry an empty Path. Because
                  // Server is set, their Root resolves to the UNC name.
                  shareList.Add(new LantavoShare(server, info.NetName, string.Empty, info.ShareType, info.Remark));
                }
                catch (ArgumentNullException ex)
                {
                  // The constructor rejects a null NetName or Path. Such an entry is traced and
                  // skipped while the remaining entries are kept.
                  LantavoTracer.TraceInfo("Can't add share folder to the collection of shares, because at least on of the following items is null: NetName, Path");
                  LantavoTracer.TraceException(LantavoTraceLevels.Error, ex);
                }
              }
              else
              {
                var info = (NativeMethods.SHARE_INFO_2)Marshal.PtrToStructure(item, structType);
                try
                {
                  // Device and IPC shares may report a null Path at this level, which makes the
                  // constructor throw so the entry is skipped.
                  shareList.Add(new LantavoShare(server, info.NetName, info.Path, info.ShareType, info.Remark));
                }
                catch (ArgumentNullException ex)
                {
                  LantavoTracer.TraceInfo("Can't add share folder to the collection of shares, because at least on of the following items is null: NetName, Path");
                  LantavoTracer.TraceException(LantavoTraceLevels.Error, ex);
                }
              }
            }
          }
          
          result = new LantavoNetworkShareResult(shareList);
        }
      }
      finally
      {
        // NOTE: we must make this call, even if an error occurred, otherwise we'll leak memory!
        if (IntPtr.Zero != pBufferInfo)
        {
          // A non-zero return is only traced; the result built above is still returned.
          if (0 != NativeMethods.NetApiBufferFree(pBufferInfo))
          {
            LantavoTracer.TraceInfo("NetApiBufferFree wasn't successful.");
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Determines whether NT is on the Operating system.
    /// </summary>
    /// <returns>
    /// <c>true</c> if Windows NT; otherwise, <c>false</c>.
    /// </returns>
    private static bool IsNT()
    {
      return PlatformID.Win32NT == Environment.OSVersion.Platform;
    }

    /// <summary>
    /// Determines whether [Windows 2000 or Windows XP / Windows Vista / Windows 7 or .Net 2003] is on the operating system.
    /// </summary>
    /// <returns>
    /// <c>true</c> if [Windows 2000 or Windows XP / Windows Vista / Windows 7 or .Net 2003] is on the operating system; 
    /// otherwise, <c>false</c>.
    /// </returns>
    private static bool IsW2KUp()
    {
      // W2KUP means W2K or XP or 2003
      OperatingSystem info = Environment.OSVersion;
      // Major version 5 and above on the NT platform covers Windows 2000 and every later release.
      if (PlatformID.Win32NT == info.Platform && info.Version.Major >= 5)
      {
        return true;
      }

      return false;
    }
    #endregion

    /// <summary>
    /// The class contains the Platform Invoke methods.
    /// </summary>
    internal static class NativeMethods
    {
      /// <summary>
      /// NetShareEnum is used to retrieve share information on a local or
      /// remote machine.
      /// </summary>
      /// <param name="lpServerName">
      /// Specifies the DNS or NetBIOS name of the remote server on which the function is to execute. If this parameter is
      /// NULL, the local computer is used.
      /// </param>
      /// <param name="dwLevel">
      /// Specifies the information level of the data required. The dwLevel parameter can be 0, 1, 2, or 502. 
      /// See the Remarks section for values that can be used to retrieve specific types of share information. 
      /// For more information on these information levels, see Share Information Level. 
      /// </param>
      /// <param name="lpBuffer">
      /// Receives a pointer to the buffer. You must free the buffer by calling the NetApiBufferFree function.
      /// </param>
      /// <param name="dwPrefMaxLen">
      /// Specifies the preferred maximum length of the returned data. 
      /// If you specify MAX_PREFERRED_LENGTH, the function allocates the amount of memory required for the data. 
      /// If you specify another value in this parameter, it can restrict the number of bytes that the function returns. 
      /// If the buffer size is insufficient to hold all entries, the function returns ERROR_MORE_DATA, 
      /// which you can ignore. (Note that a buffer size of zero is not an error.) 
      /// For more information, see Network Management Function Buffers and Network Management Function Buffer Lengths. 
      /// </param>
      /// <param name="entriesRead">
      /// Receives a value that indicates the count of elements actually enumerated.
      /// </param>
      /// <param name="totalEntries">
      /// Receives a value that indicates the approximate total number of entries that could have been enumerated from the
      /// current resume position. Note that applications should consider this value only as a hint.
      /// </param>
      /// <param name="hResume">
      /// Pointer to a value that contains a resume handle which is used to continue an existing share search.
      /// The handle should be zero on the first call and left unchanged for subsequent calls.
      /// If hResume is NULL, then no resume handle is stored.
      /// </param>
      /// <returns>
      /// If the function succeeds, the return value is NERR_Success.
      /// If the function fails, the return value can be one of the following error codes. 
      /// </returns>
      [DllImport("netapi32", CharSet = CharSet.Unicode)]
      internal static extern int NetShareEnum(
        [MarshalAs(UnmanagedType.LPWStr)] string lpServerName,
        int dwLevel,
        out IntPtr lpBuffer,
        int dwPrefMaxLen,
        out int entriesRead,
        out int totalEntries,
        ref int hResume);

      /// <summary>
      /// Frees the memory that the NetApiBufferAllocate function allocates. 
      /// Also, the NetApiBufferFree function frees the memory that other network management functions use internally 
      /// to return information to a buffer.
      /// </summary>
      /// <param name="lpBuffer">Pointer to a buffer returned previously by another network management function or by the NetApiBufferAllocate function.
      /// If this parameter is NULL, the NetApiBufferFree function returns immediately.
      /// </param>
      /// <returns>
      /// If the function succeeds, the return value is NERR_Success.
      /// If the function fails, the return value can be: ERROR_INVALID_PARAMETER.
      /// </returns>
      [DllImport("netapi32", CharSet = CharSet.None)]
      internal static extern int NetApiBufferFree(IntPtr lpBuffer);

      /// <summary>
      /// Contains information about a shared file system resource.
      /// </summary>
      [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
      internal struct SHARE_INFO_1
      {
        /// <summary>
        /// Pointer to a string that specifies the name of the share. A share name can refer to a device.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string NetName;

        /// <summary>
        /// Specifies the sharing type of the share. Included in STYPE_SPECIAL share type is the IPC$ share: 
        /// the IPC$ (interprocess communications) share is a special share that is used to facilitate 
        /// communication among servers. 
        /// </summary>
        public LantavoShareType ShareType;

        /// <summary>
        /// Pointer to a string that contains a comment associated with the share.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Remark;
      }

      /// <summary>
      /// Contains information about a shared file system resource.
      /// </summary>
      [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
      internal struct SHARE_INFO_2
      {
        /// <summary>
        /// Pointer to a string that specifies the name of the share. A share name can refer to a device.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string NetName;

        /// <summary>
        /// Specifies the sharing type of the share. Included in STYPE_SPECIAL share type is the IPC$ share: 
        /// the IPC$ (interprocess communications) share is a special share that is used to facilitate 
        /// communication among servers.
        /// </summary>
        public LantavoShareType ShareType;

        /// <summary>
        /// Pointer to a string that contains a comment associated with the share.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Remark;

        /// <summary>
        /// Specifies the shared resource's permissions.Ignored by the NERR_WkstaSetInfo, NERR_ServerSetInfo,
        /// and NERR_SessionInfo information levels.
        /// </summary>
        public int Permissions;

        /// <summary>
        /// Specifies the maximum number of concurrent connections that the shared resource can accommodate. 
        /// If this member is (DWORD) -1, the number of connections is unlimited. 
        /// You can also call the NetServerGetInfo function to retrieve the value of this field.
        /// </summary>
        public int MaxUsers;

        /// <summary>
        /// Specifies the number of current connections to the resource.
        /// </summary>
        public int CurrentUsers;

        /// <summary>
        /// Pointer to a string that specifies a local path for the share. 
        /// If this value is NULL or an empty string, the share is a device or interprocess communication (IPC) share.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Path;

        /// <summary>
        /// Pointer to a string that contains the password needed to gain access to the share.
        /// This member is only valid for share-level security; otherwise, it must be NULL.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Password;
      }
    }
  }
}

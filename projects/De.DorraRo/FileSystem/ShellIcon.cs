namespace De.DorraRo.FileSystem
{
  using System;
  using System.Drawing;
  using System.IO;
  using System.Runtime.InteropServices;
  using System.Security;
  using System.Text;
  using System.Linq.Expressions;

  /// <summary>
  /// Provides functionality to haul up the Microsoft Windows Shell icon of any file.
  /// </summary>
  public static class ShellIcon
  {
    /// <summary>
    /// Fallback icon to use when no icon could be extracted from file. Note that this is not
    /// the default icon of the system! It was just choosen to be something that can be used
    /// in presentation layer to indicate that the icon could not be determined (because maybe of 
    /// missing rights). If a different default icon is needed, this will be a parameter passed
    /// to any of the methods, but for what we need it, it is OK.
    /// </summary>
    private static readonly Icon DefaultIcon = SystemIcons.WinLogo;

    /// <summary>
    /// Gets the icon associated with the specified file by calling the shell function
    /// ExtractAssociatedIcon. If the path is invalid or the extraction fails with an
    /// argument, security or path error, the fallback icon is returned.
    /// </summary>
    /// <param name="fileName">The file to get the icon for.</param>
    /// <returns>
    /// Icon from the associated location, the fallback icon, or null if the shell returned no icon.
    /// </returns>
    public static Icon GetIcon(string fileName)
    {
      // No need for any argument but fileName
      if (null == fileName)
      {
        throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => fileName));
      }

      // The fallback survives only when one of the caught exceptions occurs. A call that succeeds
      // but finds no icon replaces it with null.
      Icon extractedIcon = DefaultIcon;

      // ArgumentOutOfRangeException has to be caught before ArgumentException, its base class, or
      // the code does not compile. FileNotFoundException is not caught here and reaches the
      // caller.
      try
      {
        // Try getting the icon the 'easy' way. This method returns null if no icon was found.
        extractedIcon = ExtractAssociatedIcon(fileName);
      }
      catch (ArgumentOutOfRangeException)
      {
      }
      catch (ArgumentException)
      {
      }
      catch (SecurityException)
      {
      }
      catch (NotSupportedException)
      {
      }
      catch (PathTooLongException)
      {
      }

      return extractedIcon;
    }

    /// <summary>
    /// Returns the icon associated with the file.
    /// </summary>
    /// <param name="filePath">
    /// Path to a file of which to extract the associated icon.
    /// </param>
    /// <returns>Icon representing the file or null.</returns>
    private static Icon ExtractAssociatedIcon(string filePath)
    {
      int iconIndex = 0;
      Uri folderUri = null;

      if (null == filePath)
      {
        throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => filePath));
      }

      // Qualify the path.
      try
      {
        // A relative name is not a valid absolute URI. It is resolved against the current
        // directory and tried again, e.g. "a.txt" in C:\work becomes C:\work\a.txt.
        folderUri = new Uri(filePath);
      }
      catch (UriFormatException)
      {
        try
        {
          filePath = Path.GetFullPath(filePath);
          folderUri = new Uri(filePath);
        }
        catch (ArgumentException ex)
        {
          throw new ArgumentException(
            LantavoNewToolsPortable.ExceptionFormat("'{0}' is not valid for '{1}'", "null", "filePath"),
            "filePath",
            ex);
        }
        catch (UriFormatException ex)
        {
          throw new ArgumentException(
            LantavoNewToolsPortable.ExceptionFormat("'{0}' is not valid for '{1}'", "null", "filePath"),
            "filePath",
            ex);
        }
      }

      // Start the icon extraction.
      if (null != folderUri && folderUri.IsFile)
      {
        // Non-file URIs skip this block and return null. A missing file raises
        // FileNotFoundException before the shell is asked.
        if (!File.Exists(filePath))
        {
          throw new FileNotFoundException(filePath);
        }

        // The shell may write the path of the icon's source back into this buffer, so it is given
        // MAX_PATH (260) characters of room.
        StringBuilder path = new StringBuilder(260);
        path.Append(filePath);
        IntPtr hIcon = NativeMethods.ExtractAssociatedIcon(new HandleRef(null, IntPtr.Zero), path, ref iconIndex);
        if (IntPtr.Zero != hIcon)
        {
          try
          {
            using (Icon shellIcon = Icon.FromHandle(hIcon))
            {
              return (Icon)shellIcon.Clone();
            }
          }
          finally
          {
            NativeMethods.DestroyIcon(hIcon);
          }
        }
      }
      
      return null;
    }

    /// <summary>
    /// Class containing api specific method.s
    /// </summary>
    private static class NativeMethods
    {
      /// <summary>
      /// Returns the icon representing the file.
      /// </summary>
      /// <param name="instance">Reserved.</param>
      /// <param name="iconPath">File that contains the icon.</param>
      /// <param name="index">
      /// Two-byte integer that specifies the Icon index to use. This parameter may also
      /// be (short)4801 to obtain a handle to the icon associated with the <paramref name="iconPath"/> file,
      /// or 19024 to obtain a handle to the icon that Explorer uses to represent unknown file types.
      /// </param>
      /// <returns> Icon that represents the executable file.</returns>
      [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
      public static extern IntPtr ExtractAssociatedIcon(HandleRef instance, StringBuilder iconPath, ref int index);

      /// <summary>
      /// Destroys an icon and frees any memory the icon occupied.
      /// </summary>
      /// <param name="handle">Handle to the icon to be destroyed.</param>
      /// <returns>True if the icon was destroyed.</returns>
      [DllImport("user32.dll", SetLastError = true)]
      [return: MarshalAs(UnmanagedType.Bool)]
      public static extern bool DestroyIcon(IntPtr handle);
    }
  }
}

namespace De.DorraRo.FileSystem
{
  using System.IO;

  /// <summary>
  /// An easier API to convert file system enumerations.
  /// </summary>
  public static class LantavoFileSystemExtensions
  {
    /// <summary>
    /// Converts the mode.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>The converted mode.</returns>
    public static FileMode Convert(this LantavoFileMode value)
    {
      // The mapping between the two enum types lies entirely in the generic helper. Each overload
      // here only fixes the source and target types.
      return LantavoNewToolsPortable.Convert<LantavoFileMode, FileMode>(value);
    }

    /// <summary>
    /// Converts the access.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>The converted access.</returns>
    public static FileAccess Convert(this LantavoFileAccess value)
    {
      return LantavoNewToolsPortable.Convert<LantavoFileAccess, FileAccess>(value);
    }

    /// <summary>
    /// Converts the share.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>The converted share.</returns>
    public static FileShare Convert(this LantavoFileShare value)
    {
      return LantavoNewToolsPortable.Convert<LantavoFileShare, FileShare>(value);
    }
  }
}

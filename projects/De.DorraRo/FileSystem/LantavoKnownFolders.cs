using System;
using System.IO;

namespace De.DorraRo.FileSystem
{
  /// <summary>
  /// The default paths of the known folders (see <see cref="LantavoKnownFolder"/>).
  /// </summary>
  public static class LantavoKnownFolders
  {
    /// <summary>
    /// Gets the default path of a known folder for the current user.
    /// </summary>
    public static string GetDefaultPath(LantavoKnownFolder knownFolder)
    {
      switch (knownFolder)
      {
        case LantavoKnownFolder.TempFiles:
          return Path.GetTempPath();
        case LantavoKnownFolder.Scans:
          return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Scans");
        case LantavoKnownFolder.CurrentUserMyDocuments:
          return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        default:
          throw new ArgumentOutOfRangeException(nameof(knownFolder), knownFolder, null);
      }
    }
  }
}

namespace De.DorraRo.FileSystem
{
  /// <summary>
  /// Folders known by name; a path written as "&lt;Name&gt;" stands for the folder's default path.
  /// </summary>
  public enum LantavoKnownFolder
  {
    TempFiles,
    Scans,
    CurrentUserMyDocuments
  }
}

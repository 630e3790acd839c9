namespace De.Lantavo.Server
{
  using System.Threading;

  using De.DorraRo;
  using De.DorraRo.Model;

  /// <summary>
  /// Represents the page size sub manager.
  /// </summary>
  public partial class LantavoPageSizeSubManager : LantavoPresetSubManager<LantavoPageSize>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="LantavoPageSizeSubManager"/> class.
    /// </summary>
    /// <param name="databaseDirectory">The database directory.</param>
    /// <param name="readerWriterLock">The ReaderWriterLock.</param>
    [LantavoTraceEntryExit]
    public LantavoPageSizeSubManager(string databaseDirectory, ReaderWriterLockSlim readerWriterLock) : base(databaseDirectory, "page_sizes.xml", true, readerWriterLock, true)
    {
    }
  }
}

using System;
using De.DorraRo;

namespace De.Lantavo.GraphicsEngine
{
  /// <summary>
  /// DFI request list class.
  /// </summary>
  public class LantavoGffCommandParameterSizeDetect : LantavoGffCommandParameter
  {
    /// <summary>
    /// Name of the file to detect the size.
    /// </summary>
    public string InputFile { get; private set; }

    /// <summary>
    /// Password for encrypted files (empty if there is no password or
    /// if the password is not known).
    /// </summary>
    public string Password { get; private set; }

    /// <summary>
    /// Should extended data be detected.
    /// </summary>
    public bool Extended { get; private set; }

    /// <summary>
    /// <see cref="EventHandler"/> for size detect init event.
    /// </summary>
    public EventHandler<LantavoFileDetailDetectEventArgs> SizeDetectInitEventHandler { get; private set; }

    /// <summary>
    /// <see cref="EventHandler"/> for file size detect finish event.
    /// </summary>
    public EventHandler<LantavoFileDetailDetectEventArgs> SizeDetectFinishedEventHandler { get; private set; }

    /// <summary>
    /// <see cref="EventHandler"/> for page size detect finish event.
    /// </summary>
    public EventHandler<LantavoPageDetailDetectEventArgs> SizeDetectPageFinishedEventHandler
    {
      get; private set;
    }

    /// <summary>
    /// Parameter for parallelized color detection
    /// </summary>
    public bool DetectColor { get; private set; }

    /// <summary>
    /// Creates a new instance of the LantavoGffCommandParameterSizeDetect class.
    /// </summary>
    ///            <param name="commandPriority">
    /// The rank of this command.
    /// </param>
    [LantavoTraceEntryExit]
    public LantavoGffCommandParameterSizeDetect(LantavoGffCommandPriority commandPriority, string inputFile, bool extended, bool detectColor, object tag, EventHandler<LantavoFileDetailDetectEventArgs> sizeDetectInitEventHandler, EventHandler<LantavoFileDetailDetectEventArgs> sizeDetectFinishedEventHandler, EventHandler<LantavoPageDetailDetectEventArgs> sizeDetectPageFinishedEventHandler)
      : base(LantavoGffCommandType.FileSizeDetection, commandPriority, tag, null)
    {
      InputFile                         = inputFile;
      // The constructor always sets the password to the empty string.
      Password                          = String.Empty;
      Extended                          = extended;
      SizeDetectInitEventHandler        = sizeDetectInitEventHandler;
      SizeDetectFinishedEventHandler    = sizeDetectFinishedEventHandler;
      SizeDetectPageFinishedEventHandler   = sizeDetectPageFinishedEventHandler;
      DetectColor                       = detectColor;
    }

    public override string ToString()
    {
      // The password is written out along with the other fields.
      return "InputFile=" + InputFile + ", Password=" + Password + ", Extended="+Extended;
    }
  }
}

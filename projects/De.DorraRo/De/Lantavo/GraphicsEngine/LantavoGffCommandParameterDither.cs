using System;

using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.GraphicsEngine
{
  /// <summary>
  /// Dither command; the print object is cloned on construction, so later edits by the caller do
  /// not reach the graphics engine.
  /// </summary>
  public class LantavoGffCommandParameterDither : LantavoGffCommandParameter
  {
    public string OutputFile { get; protected set; }

    public LantavoPrintObject PrintObject { get; private set; }

    public LantavoIccContainer IccContainer { get; private set; }

    /// <summary>
    /// Creates a new instance of the LantavoGffCommandParameterDither class.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Instances of the LantavoGffCommandParameterDither class are
    /// intended to be passed as parameter to the <see
    /// cref="LantavoGffMain.ExecuteDither"/> method.
    /// </para>
    /// </remarks>
    /// <param name="commandPriority">
    /// The rank of this command.
    /// </param>
    /// <param name="printObject">
    /// A <see cref="DorraRo.Model.LantavoPrintObject"/> describing the print object to dither.
    /// </param>
    /// <param name="outputFileName">
    /// The name of the file to dither to.
    /// </param>
    [LantavoTraceEntryExit]
    public LantavoGffCommandParameterDither(LantavoGffCommandPriority commandPriority, LantavoPrintObject printObject, string outputFileName, LantavoIccContainer iccContainer, object tag, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
      : base(LantavoGffCommandType.Dither, commandPriority, tag, progressEventHandler)
    {
      // The clone below reads printObject.PrintTask, so a null print object must be rejected here
      // first.
      if (printObject == null) throw new ArgumentNullException(nameof(printObject));

      // The clone gets its own single-object print task; only OverrideMonochromePrinting is copied
      // from the caller's task.
      this.PrintObject = ClonePrintObjectForGraphicsEngine(printObject);
      this.OutputFile = outputFileName;
      this.IccContainer = iccContainer;
    }
  }
}

/*
 * Describes a separator-sheet print. It reuses the protected print constructor with the
 * SeparatorSheet type, so the printer and task are null-checked and the task cloned as for a
 * print. The debug border stays off and no cost-tracking handler is attached. The sheet text and
 * height are stored as given.
 */
using System;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.GraphicsEngine
{
  public class LantavoGffCommandParameterSeparatorSheet : LantavoGffCommandParameterPrint
  {
    public string Text { get; private set; }

    public double Height { get; private set; }

    /// <summary>
    /// Creates a new instance of the LantavoGffCommandParameterSeparatorSheet class.
    /// </summary>
    ///            <param name="commandPriority">
    /// The rank of this command.
    /// </param>
    [LantavoTraceEntryExit]
    public LantavoGffCommandParameterSeparatorSheet(LantavoGffCommandPriority commandPriority, LantavoPrinterInfo printer, LantavoPrintTask printTask, string text,
      double height, string printModeSetup, object tag, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
      : base(LantavoGffCommandType.SeparatorSheet, commandPriority, printer, printTask, printModeSetup, tag, null, progressEventHandler)
    {
      Text    = text;
      Height  = height;
    }
  }
}

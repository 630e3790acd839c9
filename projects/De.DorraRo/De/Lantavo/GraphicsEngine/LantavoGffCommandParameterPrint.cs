/*
 * Describes a print command for one printer and one print task. Both constructors reject a null
 * printer or task. They store a task rebuilt by ClonePrintTaskForGraphicsEngine, which creates new
 * task and print-object instances but shares their property values; the printer is stored as
 * given. The public constructor takes the debug-border flag. The protected one lets derived
 * commands choose their own command type and sets the flag to false.
 */
using System;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.GraphicsEngine
{
  public class LantavoGffCommandParameterPrint : LantavoGffCommandParameter
  {
    public LantavoPrintTask PrintTask { get; private set; }

    public LantavoPrinterInfo Printer { get; private set; }

    public string PrintModeSetup { get; private set; }

    public bool AddDebugBorderline { get; private set; }

    public EventHandler<LantavoExecutingCommandCostTrackingEventArgs> CostTrackingEventHandler { get; private set; }

    /// <summary>
    /// Creates a new instance of the LantavoGffCommandParameterPrint class.
    /// </summary>
    ///            <param name="commandPriority">
    /// The rank of this command.
    /// </param>
    [LantavoTraceEntryExit]
    public LantavoGffCommandParameterPrint(LantavoGffCommandPriority commandPriority, LantavoPrinterInfo printer, LantavoPrintTask printTask, bool addDebugBorder,
      string printModeSetup, object tag, EventHandler<LantavoExecutingCommandCostTrackingEventArgs> costTrackingEventHandler,
      EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
      : base(LantavoGffCommandType.Print, commandPriority, tag, progressEventHandler)
    {
      if (printer == null)    throw new ArgumentNullException(nameof(printer));
      if (printTask == null)  throw new ArgumentNullException(nameof(printTask));

      // The clone iterates printTask.PrintObjects, so a task whose object list is null throws
      // here.
      PrintTask                   = ClonePrintTaskForGraphicsEngine(printTask);
      Printer                     = printer;
      PrintModeSetup              = printModeSetup;
      AddDebugBorderline          = addDebugBorder;
      CostTrackingEventHandler    = costTrackingEventHandler;
    }

    /// <summary>
    /// This constructor is used by derived command types such as the separator sheet. It has no
    /// debug-border parameter.
    /// </summary>
    [LantavoTraceEntryExit]
    protected LantavoGffCommandParameterPrint(LantavoGffCommandType commandType, LantavoGffCommandPriority commandPriority, LantavoPrinterInfo printer, LantavoPrintTask printTask, string printModeSetup, 
                                          object tag, EventHandler<LantavoExecutingCommandCostTrackingEventArgs> costTrackingEventHandler,
                                          EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
      : base(commandType, commandPriority, tag, progressEventHandler)
    {
      if (printer == null)    throw new ArgumentNullException(nameof(printer));
      if (printTask == null)  throw new ArgumentNullException(nameof(printTask));

      PrintTask                   = ClonePrintTaskForGraphicsEngine(printTask);
      Printer                     = printer;
      PrintModeSetup              = printModeSetup;
      CostTrackingEventHandler    = costTrackingEventHandler;

      AddDebugBorderline = false;
    }
  }
}

using System;

using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.GraphicsEngine
{
  /// <summary>
  /// Splits a multipage PostScript print object; each overload clones the print object before
  /// storing it.
  /// </summary>
  public class LantavoGffCommandParameterMultipagePsSeparation : LantavoGffCommandParameter
  {
    public LantavoPrintObject PrintObject { get; private set; }

    public LantavoIccContainer IccSetting { get; private set; }

    public EventHandler<LantavoMultipagePsEventArgs> PageSeparatedEventHandler { get; private set; }

    /// <summary>
    /// Creates a new instance of the LantavoGffCommandParameterMultipagePsSeparation class.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This is the overload for the case, when no event handling
    /// object are provided. This case will be used when executing
    /// multipage PS separation commands.
    /// </para>
    /// </remarks>
    [LantavoTraceEntryExit]
    public LantavoGffCommandParameterMultipagePsSeparation(
      LantavoGffCommandPriority commandPriority,
      LantavoPrintObject printObject, LantavoIccContainer iccSetting, object tag)
      : base(LantavoGffCommandType.MultipagePsSeparation, commandPriority, tag, null)
    {
      // The clone dereferences printObject.PrintTask, so a null print object or task throws here.
      PrintObject = ClonePrintObjectForGraphicsEngine(printObject);
      IccSetting  = iccSetting;
    }

    /// <summary>
    /// Creates a new instance of the LantavoGffCommandParameterMultipagePsSeparation class.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This is the overload for the case, when only the page
    /// separated event handling object is provided. This case will be
    /// used when extracting files outside the maincontroller (e.g.
    /// user application).
    /// </para>
    /// </remarks>
    [LantavoTraceEntryExit]
    public LantavoGffCommandParameterMultipagePsSeparation(LantavoGffCommandPriority commandPriority,
      LantavoPrintObject printObject, LantavoIccContainer iccSetting, object tag, EventHandler<LantavoMultipagePsEventArgs> pageSeparatedEventHandler)
      : base(LantavoGffCommandType.MultipagePsSeparation, commandPriority, tag, null)
    {
      PrintObject = ClonePrintObjectForGraphicsEngine(printObject);
      IccSetting = iccSetting;
      PageSeparatedEventHandler = pageSeparatedEventHandler;
    }

    /// <summary>
    /// Creates a new instance of the LantavoGffCommandParameterMultipagePsSeparation class.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This is the overload for the case, that only the progress
    /// event handler is provided.
    /// </para>
    /// </remarks>
    [LantavoTraceEntryExit]
    public LantavoGffCommandParameterMultipagePsSeparation(LantavoGffCommandPriority commandPriority,
      LantavoPrintObject printObject, LantavoIccContainer iccSetting, object tag, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
      : base(LantavoGffCommandType.MultipagePsSeparation, commandPriority, tag, progressEventHandler)
    {
      PrintObject = ClonePrintObjectForGraphicsEngine(printObject);
      IccSetting = iccSetting;
    }
  }
}

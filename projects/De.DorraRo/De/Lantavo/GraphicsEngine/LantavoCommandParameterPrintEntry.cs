/*
 * Captures one print object's setup string, its id and its position converted to pixels at that
 * object's own print resolution. The object is only read in the constructor and is not kept.
 */
using System;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.GraphicsEngine
{
  /// <summary>
  /// DTO to hold data needed for a print entry for printing.
  /// </summary>
  [Serializable]
  public class LantavoCommandParameterPrintEntry
  {
    public string InputSetup { get; private set; }

    public LantavoPixelPosition PrintPosition { get; private set; }

    public long PrintObjectId { get; private set; }

    public LantavoCommandParameterPrintEntry(string inputSetup, LantavoPrintObject printObject)
    {
      // A null print object throws before any property is set, so no half-filled entry is created.
      if (printObject == null) throw new ArgumentNullException(nameof(printObject));
      
      this.InputSetup = inputSetup;
      this.PrintObjectId = printObject.Id;
      this.PrintPosition = printObject.PrintPosition.ToPixelPosition(printObject.PrintResolution);
    }
  }
}

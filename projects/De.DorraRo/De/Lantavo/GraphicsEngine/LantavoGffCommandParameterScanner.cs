/*
 * Carries a single scanner command, the scanner it targets and an optional extra job string. All
 * three are getter-only and stored without null checks. LantavoGffCommand.IsScannerCommand
 * compares against ScannerCommand.
 */
using System;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.GraphicsEngine
{
  public class LantavoGffCommandParameterScanner : LantavoGffCommandParameter
  {
    public LantavoScannerCommand ScannerCommand
    {
      get;
    }

    public LantavoScannerInfo ScannerInfo
    {
      get;
    }

    public string AdditionalJobParameter
    {
      get; 
    }

    /// <summary>
    /// Creates a new instance of the LantavoGffCommandParameterScanner class.
    /// </summary>
    [LantavoTraceEntryExit]
    public LantavoGffCommandParameterScanner(LantavoGffCommandPriority commandPriority, LantavoScannerCommand scannerCommand, LantavoScannerInfo scannerInfo, object tag, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler, string additionalJobParameter)
      : base(LantavoGffCommandType.ScannerCommand, commandPriority, tag, progressEventHandler)
    {
      ScannerCommand = scannerCommand;
      ScannerInfo    = scannerInfo;
      AdditionalJobParameter = additionalJobParameter;
    }
  }
}

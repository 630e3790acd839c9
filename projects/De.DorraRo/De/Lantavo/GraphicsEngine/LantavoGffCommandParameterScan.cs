using System;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Scanner;

namespace De.Lantavo.GraphicsEngine
{
  /// <summary>
  /// Scan command; no argument is checked, and all of them are stored as given.
  /// </summary>
  public class LantavoGffCommandParameterScan : LantavoGffCommandParameter
  {
    public LantavoScanRequest ScanParameter { get; private set; }

    public LantavoScannerInfo ScannerInfo { get; private set; }

    public string OutputFileName { get; private set; }

    /// <summary>Is this the main scan comming from client</summary>
    public bool IsMainScan { get; private set; }

    /// <summary>Is this a scan done after a main scan</summary>
    public bool IsFollowUpScan { get; private set; }

    /// <summary>
    /// Stores the data handler event.
    /// </summary>
    public EventHandler<LantavoExecutingCommandGraphicsDataEventArgs> DataReceivedEventHandler { get; private set; }

    /// <summary>
    /// Stores the data init handler event.
    /// </summary>
    public EventHandler<LantavoExecutingCommandGraphicsDataInitEventArgs> DataInitEventHandler { get; private set; }

    /// <summary>
    /// Creates a new instance of the LantavoGffCommandParameterScan class.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Instances of the LantavoGffCommandParameterScan class are
    /// intended to be passed as parameter to the <see
    /// cref="LantavoGffMain.ExecuteScan"/> method.
    /// </para>
    /// </remarks>
    /// <param name="commandPriority">
    /// The rank of this command.
    /// </param>
    /// <param name="scanParameter">
    /// A <see cref="LantavoScanRequest"/> describing the scan to perform.
    /// </param>
    /// <param name="scannerInfo"></param>
    /// <param name="outputFileName"></param>
    /// <param name="tag"></param>
    /// <param name="progressEventHandler"></param>
    /// <param name="dataInitEventHandler"></param>
    [LantavoTraceEntryExit]
    public LantavoGffCommandParameterScan(LantavoGffCommandPriority commandPriority, LantavoScanRequest scanParameter,
      LantavoScannerInfo scannerInfo, string outputFileName, object tag, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler ,
      EventHandler<LantavoExecutingCommandGraphicsDataInitEventArgs> dataInitEventHandler,
      EventHandler<LantavoExecutingCommandGraphicsDataEventArgs> dataReceivedEventHandler,
      bool isMainScan, bool isFollowUpScan)
      : base(LantavoGffCommandType.Scan, commandPriority, tag, progressEventHandler)
    {
      // Data init and data received handlers get the scanned graphics data; either may be null.
      DataInitEventHandler  = dataInitEventHandler;
      DataReceivedEventHandler = dataReceivedEventHandler;
      ScanParameter         = scanParameter;
      ScannerInfo           = scannerInfo;
      OutputFileName        = outputFileName;
      IsMainScan            = isMainScan;
      IsFollowUpScan        = isFollowUpScan;
    }
  }
}

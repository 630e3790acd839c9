/*
 * Carries what a scan-processing command needs to turn an input file into an output file, with
 * optional stamping, demo stamp, an additional border and appending, along with the job file it
 * belongs to. Values are stored as given. The job file is the only argument checked for null, so
 * file names, the stamp setting and the border may be null.
 */
using System;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.GraphicsEngine
{
  /// <summary>
  /// Parameters for the scan processing operation
  /// </summary>
  public class LantavoGffCommandParameterScanProcessing : LantavoGffCommandParameter
  {
    /// <summary>
    /// The three file-name properties have protected setters, so a derived class can still change
    /// them. The remaining properties are fixed once construction ends.
    /// </summary>
    public string InputFile { get; protected set; }

    public string OutputFile { get; protected set; }

    public string ExtractedIccProfileFileName { get; protected set; }

    public LantavoJobFile JobFile { get; private set; }

    public LantavoStampSetting StampSetting { get; private set; }

    public bool DoDemoStamp { get; private set; }

    public bool DoAppend { get; private set; }

    public LantavoMillimeterBorder AdditionalBorder { get; private set; }

    /// <summary>
    /// Creates a new instance of the LantavoGffCommandParameterScanProcessing class.
    /// </summary>
    ///            <param name="commandPriority">
    /// The rank of this command.
    /// </param>
    [LantavoTraceEntryExit]
    public LantavoGffCommandParameterScanProcessing(LantavoGffCommandPriority commandPriority, string inputFile, LantavoJobFile jobFile, string outputFileName, string extractedIccProfileFileName, LantavoStampSetting stampSetting, bool doDemoStamp, 
        LantavoMillimeterBorder additionalBorder, bool doAppend, object tag, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
      : base(LantavoGffCommandType.ScanProcessing, commandPriority, tag, progressEventHandler)
    {
      if (jobFile == null) throw new ArgumentNullException(nameof(jobFile));

      InputFile                   = inputFile;
      JobFile                     = jobFile;
      OutputFile                  = outputFileName;
      ExtractedIccProfileFileName = extractedIccProfileFileName;
      StampSetting                = stampSetting;
      DoDemoStamp                 = doDemoStamp;
      DoAppend                    = doAppend;
      AdditionalBorder            = additionalBorder;
    }
  }
}

using System;
using De.DorraRo.Model;

// ReSharper disable once CheckNamespace

namespace De.Lantavo.GraphicsEngine
{
  /// <summary>
  /// A base class for events arising from the execution of a graphics
  /// engine command.
  /// </summary>
  public abstract class LantavoExecutingCommandBaseEventArgs : EventArgs
  {
    /// <summary>
    /// Gets the value describing the command this event refers to.
    /// </summary>
    public LantavoGffCommandParameter CommandParameter { get; private set; }

    /// <summary>
    /// Creates a new instance of the LantavoExecutingCommandBaseEventArgs class.
    /// </summary>
    /// <param name="commandParameter">
    /// The value describing the command this event refers to.
    /// </param>
    protected LantavoExecutingCommandBaseEventArgs(LantavoGffCommandParameter commandParameter)
    {
      CommandParameter = commandParameter;
    }
  }

  /// <summary>
  /// Data for the ExecutingCommandProgressChanged events.
  /// </summary>
  public class LantavoExecutingCommandProgressEventArgs : LantavoExecutingCommandBaseEventArgs
  {
    /// <summary>
    /// Gets the progress value (in percent).
    /// </summary>
    public double Progress { get; private set; }

    /// <summary>
    /// Gets or sets if the command should be interrupted.
    /// </summary>
    public bool DoInterrupt { get; set; }

    /// <summary>
    /// Creates a new instance of the
    /// ExecutingCommandProgressEventArgs class.
    /// </summary>
    /// <param name="commandParameter"></param>
    /// <param name="progress">
    /// The progress value (in percent).
    /// </param>
    public LantavoExecutingCommandProgressEventArgs(LantavoGffCommandParameter commandParameter, double progress) : base(commandParameter)
    {
      Progress    = progress;
      DoInterrupt = false;
    }
  }

  /// <summary>
  /// Data for the ExecutingCommandMultipagePsProcessed events.
  /// </summary>
  public class LantavoExecutingCommandMultipagePsEventArgs : LantavoExecutingCommandBaseEventArgs
  {
    /// <summary>
    /// The path of the processed page file.
    /// </summary>
    public string PageFilePath { get; private set; }

    /// <summary>
    /// The index of the processed page file (0-based).
    /// </summary>
    public int PageIndex { get; private set; }

    /// <summary>
    /// Gets or sets if the command should be interrupted.
    /// </summary>
    public bool DoInterrupt { get; set; }

    /// <summary>
    /// Creates a new instance of the ExecutingCommandMultipagePsEventArgs class.
    /// </summary>
    /// <param name="commandParameter"></param>
    /// <param name="pageFilePath">
    /// The path of the processed page file.
    /// </param>
    /// <param name="pageIndex">
    /// The page index of the processed page file (0-based).
    /// </param>
    public LantavoExecutingCommandMultipagePsEventArgs(LantavoGffCommandParameter commandParameter, string pageFilePath, int pageIndex)
      : base(commandParameter)
    {
      PageFilePath  = pageFilePath;
      PageIndex     = pageIndex;
      DoInterrupt   = false;
    }
  }

  /// <summary>
  /// Data for the ExecutingCommandCostTracking events.
  /// </summary>
  public class LantavoExecutingCommandCostTrackingEventArgs : LantavoExecutingCommandBaseEventArgs
  {
    /// <summary>
    /// Cost tracking data of the printed file.
    /// </summary>
    public LantavoCostTrackingData CostTrackingData { get; private set; }

    /// <summary>
    /// ID of the print obejct.
    /// </summary>
    public long PrintObjectId { get; private set; }

    /// <summary>
    /// Creates a new instance of the ExecutingCommandCostTrackingEventArgs class.
    /// </summary>
    /// <param name="commandParameter"></param>
    /// <param name="costTrackingData"></param>
    /// <param name="printObjectId"></param>
    public LantavoExecutingCommandCostTrackingEventArgs(LantavoGffCommandParameter commandParameter,
      LantavoCostTrackingData costTrackingData, long printObjectId)
      : base(commandParameter)
    {
      CostTrackingData = costTrackingData;
      PrintObjectId    = printObjectId;
    }
  }

  /// <summary>
  /// Data for the ExecutingCommandFinished events.
  /// </summary>
  public class LantavoExecutingCommandEventArgs : LantavoExecutingCommandBaseEventArgs
  {
    /// <summary>
    /// The graphics engine factory output.
    /// </summary>
    public object Result { get; private set; }

    /// <summary>
    /// Fully qualified name of the logfile
    /// </summary>
    public string LogFile
    {
      get
      {
        // Returns empty when there is no parameter; the parameter's own LogFile may still be null,
        // unlike LantavoGffCommand.LogFile.
        if (CommandParameter == null)
        {
          return string.Empty;
        }

        return CommandParameter.LogFile;
      }
    }

    /// <summary>
    /// Creates a new instance of the ExecutingCommandEventArgs class
    /// </summary>
    /// <param name="commandParameter"></param>
    /// <param name="result">
    /// The graphics engine factory output.
    /// </param>
    public LantavoExecutingCommandEventArgs(LantavoGffCommandParameter commandParameter, object result) : base(commandParameter)
    {
      Result = result;
    }
  }

  /// <summary>
  /// Carries one buffer of graphics data; EndOfData marks the final buffer.
  /// </summary>
  public class LantavoExecutingCommandGraphicsDataEventArgs : LantavoExecutingCommandBaseEventArgs
  {
    /// <summary>
    /// Buffer with data
    /// </summary>
    public byte[] Data { get; private set; }

    /// <summary>
    /// Indicates whether this buffer is the end of the data.
    /// </summary>
    public bool EndOfData { get; set; }

    /// <summary>
    /// Creates a new instance of the LantavoExecutingCommandGraphicsDataEventArgs class
    /// </summary>
    public LantavoExecutingCommandGraphicsDataEventArgs(LantavoGffCommandParameter commandParameter, byte[] data, bool endOfData)
      : base(commandParameter)
    {
      Data      = data;
      EndOfData = endOfData;
    }
  }
}

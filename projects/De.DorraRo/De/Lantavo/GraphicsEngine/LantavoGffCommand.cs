using System;
using System.Globalization;

using De.DorraRo;

namespace De.Lantavo.GraphicsEngine
{
  /// <summary>
  /// This Class is the Container for all data needed to process a job/command with the graphics engine factory.
  /// </summary>
  public class LantavoGffCommand : IComparable
  {
    /// <summary>
    /// The type of this command.
    /// </summary>
    public LantavoGffCommandType CommandType
    {
      get { return CommandParameter.CommandType; }
    }

    /// <summary>
    /// The parameter object of this command.
    /// </summary>
    public LantavoGffCommandParameter CommandParameter
    {
      get; 
      private set;
    }

    /// <summary>
    /// The execution time of this command.
    /// </summary>
    public TimeSpan ExecutionTime
    {
      get;
      set; 
    }

    /// <summary>
    /// Reference id.
    /// </summary>
    public long ReferenceId
    {
      get; 
      private set;
    }

    public string LogFile
    {
      // Never returns null; a missing log file name becomes the empty string.
      get { return CommandParameter.LogFile ?? String.Empty; }
    }

    /// <summary>
    /// Creates a new instance of the LantavoGffCommand class.
    /// </summary>
    public LantavoGffCommand(LantavoGffCommandParameter commandParameter, long referenceId)
    {
      // CommandType and LogFile read through the parameter, so a command without one is refused.
      if (commandParameter == null) throw new ArgumentNullException(nameof(commandParameter));

      CommandParameter = commandParameter;
      ReferenceId      = referenceId;
    }

    public bool IsScannerCommand(LantavoScannerCommand scannerCommand)
    {
      var command = CommandParameter as LantavoGffCommandParameterScanner;
      // Yields false for every non-scanner parameter, because a null ScannerCommand? compares
      // unequal to any enum value.
      return command?.ScannerCommand == scannerCommand;
    }

    /// <summary>
    /// Provides a human-readable representation of the object.
    /// </summary>
    /// <returns>
    /// A string containing the human-readable representation.
    /// </returns>
    public override string ToString()
    {
      return String.Format(CultureInfo.InvariantCulture,
                           "(CommandType={0}, ReferenceId={1}, CommandParameter={2})",
                           CommandType, ReferenceId, CommandParameter);
    }

    /// <summary>
    /// Compares the current object with another object of the same type.
    /// </summary>
    /// <returns>
    /// Less then zero: This object is ordered before the other object.<br />
    /// Zero: This object has equal order to the other object.<br />
    /// Greater then zero: This object is ordered after the other
    /// object.<br />
    /// </returns>
    public int CompareTo(object obj)
    {
      // This instance is equal to the same reference.
      if (this == obj) return 0;
      // Anything that is not a command, null included, sorts before this command, because this
      // returns 1.
      var other = obj as LantavoGffCommand;
      if (other == null) return 1;

      // Primary key is the command priority, compared in its natural order.
      int result = CommandParameter.CommandPriority.CompareTo(other.CommandParameter.CommandPriority);
      if (result == 0)
      {
        // Ties on priority are broken by job rank in descending order. With equal priority,
        // JobRank 5.0 sorts before JobRank 2.0.
        result = -CommandParameter.JobRank.CompareTo(other.CommandParameter.JobRank);
      }
      return result;
    }
  }
}

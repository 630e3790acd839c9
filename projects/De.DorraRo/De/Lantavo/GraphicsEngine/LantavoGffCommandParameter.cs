using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.Remoting.Lifetime;

using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.GraphicsEngine
{
  /// <summary>
  /// This Interface realizes the graphics engine factory message class, which holds all parameters needed to execute a graphics command.
  /// </summary>
  public abstract class LantavoGffCommandParameter : MarshalByRefObject
  {
    /// <summary>
    /// Object that holds some id informations of the job that initiated the graphics command.
    /// </summary>
    public object Tag { get; private set; }

    /// <summary>
    /// Type of the graphics command.
    /// </summary>
    public LantavoGffCommandType CommandType { get; private set; }

    /// <summary>
    /// Rank priority of this command
    /// </summary>
    public LantavoGffCommandPriority CommandPriority { get; private set; }

    /// <summary>
    /// The rank of the job that produced this command parameter.
    /// </summary>
    public double JobRank { get; set; }

    public string LogFile { get; set; }

    /// <summary>
    /// Event handler for progress information.
    /// </summary>
    public EventHandler<LantavoExecutingCommandProgressEventArgs> ProgressEventHandler { get; private set; }

    /// <summary>
    /// Original file name containing the graphics (without sequence
    /// number).
    /// </summary>
    public string OriginalFileName { get; set; }

    /// <summary>
    /// Creates a new instance of the LantavoGffCommandParameter class.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This Instances of the LantavoGffCommandParameter class are not
    /// intended to be used directly. These are only intended to be
    /// used as base for these classes encapsulating the different
    /// graphics engine commands.
    /// </para>
    /// </remarks>
    [LantavoTraceEntryExit]
    protected LantavoGffCommandParameter(LantavoGffCommandType commandType, LantavoGffCommandPriority commandPriority, object tag,
                                     EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
    {
      CommandPriority       = commandPriority;
      CommandType           = commandType;
      Tag                   = tag;
      ProgressEventHandler  = progressEventHandler;
    }

    /// <summary>
    /// Sets the lease times of this instance (5 minutes initial and on call).
    /// </summary>
    [LantavoTraceEntryExit]
    public override object InitializeLifetimeService()
    {
      // Each call renews the lease for at least 5 minutes. A sponsor that takes longer than 2
      // minutes to answer is dropped, and the object can then be collected.
      var lease = (ILease)base.InitializeLifetimeService();

      lease.InitialLeaseTime = TimeSpan.FromMinutes(5);
      lease.RenewOnCallTime = TimeSpan.FromMinutes(5);
      lease.SponsorshipTimeout = TimeSpan.FromMinutes(2);

      return lease;
    }

    public override string ToString()
    {
      return String.Format(CultureInfo.InvariantCulture,
                           "(CommandType={0}, CommandPriority={1})",
                           CommandType, CommandPriority);
    }

    /// <summary>
    /// Creates a deep copy of a print object required to execute the graphics engine.
    /// </summary>
    /// <param name="printObject">
    /// The print object that should be cloned.
    /// </param>
    /// <returns>
    /// The cloned print object.
    /// </returns>
    public static LantavoPrintObject ClonePrintObjectForGraphicsEngine(LantavoPrintObject printObject)
    {
      // The copy gets a fresh print task that holds only this copy, so it never refers back to the
      // caller's task or its sibling objects.
      var result    = new LantavoPrintObject();
      result.PrintTask = new LantavoPrintTask();
      result.PrintTask.OverrideMonochromePrinting = printObject.PrintTask.OverrideMonochromePrinting;
      result.PrintTask.PrintObjects = new Collection<LantavoPrintObject>{result};
      var properties = printObject.GetType().GetProperties();
      foreach (var property in properties)
      {
        // PrintTask is skipped because it was set above; read-only properties are skipped because
        // they cannot be set.
        if (property.Name != "PrintTask" && property.CanWrite)
        {
          // Values are copied by reference, so reference-typed properties stay shared with the
          // source; only the object and its task are new.
          result.GetType().GetProperty(property.Name).SetValue(result, property.GetValue(printObject, null), null);
        }
      }
      return result;
    }

    /// <summary>
    /// Creates a deep copy of a print task required to execute the graphics engine.
    /// </summary>
    /// <param name="printTask">
    /// The print task that should be cloned.
    /// </param>
    /// <returns>
    /// The cloned print task.
    /// </returns>
    protected static LantavoPrintTask ClonePrintTaskForGraphicsEngine(LantavoPrintTask printTask)
    {
      var result = new LantavoPrintTask();
      var properties = printTask.GetType().GetProperties();
      foreach (var property in properties)
      {
        // PrintObjects is rebuilt below from clones; PrintSet is left at its default in the copy.
        if ((property.Name != "PrintObjects") && (property.Name != "PrintSet") && property.CanWrite)
        {
          result.GetType().GetProperty(property.Name).SetValue(result, property.GetValue(printTask, null), null);
        }
      }
      var resultPrintObjects = new Collection<LantavoPrintObject>();
      // Each cloned object gets its own one-item task, not the task returned here. A null
      // PrintObjects collection throws here.
      foreach (var printObject in printTask.PrintObjects)
      {
        var resultPrintObject = ClonePrintObjectForGraphicsEngine(printObject);
        resultPrintObjects.Add(resultPrintObject);
      }
      result.PrintObjects = resultPrintObjects;

      return result;
    }
  }
}

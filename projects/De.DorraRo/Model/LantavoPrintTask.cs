/*
 * Holds one print task: a group of print objects printed together, belonging to one print set.
 * Links both up to the set and down to the objects are kept in step through property setters and
 * FixupCollection change events. Height, IsMonochrome and JobId are worked out from the objects on
 * each read, and IsMonochrome and the comparison helpers look only at the first object. The static
 * helpers build new task orders from a sequence, grouping consecutive tasks by ExitPaperOrder or
 * SetNumber and reversing each group.
 */
namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.Serialization;
    using De.DorraRo;

    /// <summary>
    /// Represents the LantavoPrintTask data transfer object (DTO).
    /// Every print task refers to exactly one print job definition and printer.
    /// A one job - many printers relationship is achieved by creating several print tasks.
    /// </summary>
    [DataContract(IsReference = true)]
    [KnownType(typeof(LantavoPrintObject))]
    [KnownType(typeof(LantavoPrintSet))]
    public class LantavoPrintTask
    {
        /// <summary>
        /// If adding new value types, set them nullable to ensure sending values of zero to the server.
        /// </summary>
        public LantavoPrintTask()
        {
            // Ids come from a static counter starting at 1, one per constructed instance. The data
            // contract serializer does not run constructors, so deserialized tasks keep the
            // serialized Id.
            Id = _currentPrintTaskId++;
        }

        [DataMember]
        public virtual long Id { get; set; }

        /// <summary>
        /// Gets the job id if all print objects have the same ID, otherwise the return value will be -1.
        /// </summary>
        public long JobId
        {
            get
            {
                // Worked out again on each read from the current print objects, using the same
                // rule as LantavoPrintSet.JobId.
                this.GetUnitaryJobId();
                return _jobId;
            }
        }

        public string PrinterJobId { get; set; }

        public double ReportedUsedRollWidth { get; set; }

        public int ReportedCopies { get; set; }

        [DataMember]
        public virtual Collection<LantavoPrintObject> PrintObjects
        {
            // The first read creates a FixupCollection with FixupPrintObjects hooked, so adding an
            // object sets its PrintTask to this task.
            get
            {
                if (_printObjects == null)
                {
                    FixupCollection<LantavoPrintObject> newCollection = new FixupCollection<LantavoPrintObject>();
                    newCollection.CollectionChanged += FixupPrintObjects;
                    _printObjects = newCollection;
                }

                return _printObjects;
            }

            set
            {
                // Moves the handler from the old collection to the new one; a plain Collection
                // gets none, and objects already in the assigned collection are not re-pointed.
                if (!ReferenceEquals(_printObjects, value))
                {
                    FixupCollection<LantavoPrintObject> previousCollection = _printObjects as FixupCollection<LantavoPrintObject>;
                    if (previousCollection != null)
                    {
                        previousCollection.CollectionChanged -= FixupPrintObjects;
                    }

                    _printObjects = value;
                    FixupCollection<LantavoPrintObject> newCollection = value as FixupCollection<LantavoPrintObject>;
                    if (newCollection != null)
                    {
                        newCollection.CollectionChanged += FixupPrintObjects;
                    }
                }
            }
        }

        public double Height
        {
            get
            {
                // Bottom edge of the lowest object; example: top 0 with height 200 and top 150
                // with height 100 give 250. An empty task gives 0.
                double height = 0;
                foreach (var item in this.PrintObjects)
                {
                    height = Math.Max(height, item.PrintPosition.Top + item.SizeForNesting.Height);
                }

                return height;
            }
        }

        public bool IsMonochrome
        {
            get
            {
                // Decided by the first object only, and any mode other than Color counts as mono;
                // First throws if the task has no objects.
                return this.PrintObjects.First().PrintQualitySetting.ColorMode != LantavoColorMode.Color;
            }
        }

        /// <summary>
        /// The PrintSet property's name.
        /// </summary>
        public const string PrintSetPropertyName = "PrintSet";

        private LantavoPrintSet _printSet;

        /// <summary>
        /// Gets or sets LantavoPrintSet DTO.
        /// </summary>        
        [DataMember]
        public virtual LantavoPrintSet PrintSet 
        {
            get
            {
                return _printSet;
            }

            set
            {
                // The field is set before the fixup so that removing this task from the old set
                // leaves the new owner in place, because the old set's handler clears only
                // back-links that still point at it. Adding to the new set calls this setter
                // again, where the ReferenceEquals check stops the loop.
                if (!ReferenceEquals(_printSet, value))
                {
                    var previousValue = _printSet;
                    _printSet = value;
                    this.FixupPrintSet(previousValue);
                }
            }
        }

        /// <summary>
        /// The PrintObjects property's name.
        /// </summary>
        public const string PrintObjectsPropertyName = "PrintObjects";

        private Collection<LantavoPrintObject> _printObjects;

        /// <summary>
        /// Set by LantavoPrintSet.PrintingTime when a mono run is estimated to be quicker in
        /// colour.
        /// </summary>
        [DataMember]
        public bool OverrideMonochromePrinting { get; set; }

        /// <summary>
        /// Set's the specified status to all print tasks' print objects where IsFinished is false.
        /// </summary>
        /// <param name="status">New status of the unfinished print objects.</param>
        public void SetStatusToUnfinishedPrintObjects(LantavoProcessingStatuses status)
        {
            foreach (var item in PrintObjects)
            {
                // Objects whose status passes HasOnly for the completed and print-file-generation
                // flags are left as they are.
                if (!item.Status.HasOnly(LantavoProcessingStatuses.CompletedSuccessful | LantavoProcessingStatuses.CompletedWithError | LantavoProcessingStatuses.GeneratingPrintFile))
                {
                    if (status.HasAny(LantavoProcessingStatuses.CanceledBeingProcessed | LantavoProcessingStatuses.CanceledBeforeProcessing))
                    {
                        // Cancel statuses stamp FinishedAt with local time and replace the status
                        // outright.
                        item.FinishedAt = DateTime.Now;
                        item.Status = status;
                        LantavoTracer.TraceInfo("Set the FinishedAt to {0} on item {2} ({1}, Status {3}).", item.FinishedAt, item.JobId, item.JobTitle, status);
                    }
                    else
                    {
                        // Keep the cut flag if a print object was already processed
                        if (item.Status.HasAny(LantavoProcessingStatuses.CutDone))
                        {
                            // Other statuses keep CutDone, so an object that was already cut keeps
                            // that flag.
                            item.Status = status | LantavoProcessingStatuses.CutDone;
                        }
                        else
                        {
                            item.Status = status;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reorders the print tasks. Collated prints or prints leaving through the loch will be reordered so the first item will be printed last.
        /// Prints without "ExitingPaperOrder First" or "Collated" will be placed at the top of the set.
        /// </summary>
        /// <param name="printTasks">The print tasks in the original, unchanged order.</param>
        /// <param name="isCollated">True, if the set is collated.</param>
        /// <returns>Reordered print tasks.</returns>
        public static FixupCollection<LantavoPrintTask> ReorderPrintTaskForFirstPageOnTop(IEnumerable<LantavoPrintTask> printTasks, bool isCollated)
        {
            // Tasks marked First or Undefined go out at once; a run of consecutive Last tasks is
            // held back and emitted reversed. Example: A(First), B(Last), C(Last), D(First) give
            // A, C, B, D. When collated, a held run is also emitted at a SetNumber change, so
            // B(Last, set 1), C(Last, set 2) stay B, C. Unknown values are logged and appended at
            // once, ahead of any run still held back.
            if (printTasks == null)
            {
                throw new ArgumentNullException("printTasks");
            }

            var reorderedPrintTasks = new FixupCollection<LantavoPrintTask>();
            var flipSheetPrintTasks = new List<LantavoPrintTask>();

            // ToList takes a copy first, so the input is read once.
            foreach (var task in printTasks.ToList())
            {
                if (isCollated && flipSheetPrintTasks.Any() && task.PrintObjects.First().SetNumber != flipSheetPrintTasks.First().PrintObjects.First().SetNumber)
                {
                    flipSheetPrintTasks.Reverse();
                    foreach (var reorderedTask in flipSheetPrintTasks)
                    {
                        reorderedPrintTasks.Add(reorderedTask);
                    }

                    flipSheetPrintTasks.Clear();
                }

                switch (task.PrintObjects.First().ExitPaperOrder)
                {
                    case LantavoPaperOrder.Undefined:
                    case LantavoPaperOrder.First:
                        if (flipSheetPrintTasks.Any())
                        {
                            flipSheetPrintTasks.Reverse();
                            foreach (var reorderedTask in flipSheetPrintTasks)
                            {
                                reorderedPrintTasks.Add(reorderedTask);
                            }

                            flipSheetPrintTasks.Clear();
                        }

                        reorderedPrintTasks.Add(task);
                        break;

                    case LantavoPaperOrder.Last:
                        flipSheetPrintTasks.Add(task);
                        break;

                    default:
                        LantavoTracer.TraceError("Invalid ExitPaperOrder {0}", task.PrintObjects.First().ExitPaperOrder);
                        reorderedPrintTasks.Add(task);
                        break;
                }
            }

            // A Last run still held back at the end is emitted reversed.
            flipSheetPrintTasks.Reverse();
            foreach (var task in flipSheetPrintTasks)
            {
                reorderedPrintTasks.Add(task);
            }

            return reorderedPrintTasks;
        }

        /// <summary>
        /// Reverses each run of consecutive tasks that share the run's first SetNumber; example: a,
        /// b (set 1) and c, d, e (set 2) give b, a, e, d, c.
        /// </summary>
        public static FixupCollection<LantavoPrintTask> ReversePrintTasksWithinSet(IEnumerable<LantavoPrintTask> printTasks)
        {
            if (printTasks == null)
            {
                throw new ArgumentNullException("printTasks");
            }

            var reorderedPrintTasks = new FixupCollection<LantavoPrintTask>();
            var orderedList = new List<LantavoPrintTask>();

            foreach (var task in printTasks.ToList())
            {
                if (orderedList.Any() && task.PrintObjects.First().SetNumber != orderedList.First().PrintObjects.First().SetNumber)
                {
                    orderedList.Reverse();
                    foreach (var reorderedTask in orderedList)
                    {
                        reorderedPrintTasks.Add(reorderedTask);
                    }

                    orderedList.Clear();
                }

                orderedList.Add(task);                
            }

            orderedList.Reverse();
            foreach (var task in orderedList)
            {
                reorderedPrintTasks.Add(task);
            }

            return reorderedPrintTasks;
        }

        /// <summary>
        /// Compares only the first objects' MediaId and MediaSizeId. A null other throws
        /// ArgumentNullException, an empty other throws ArgumentException, and an empty current
        /// task throws InvalidOperationException.
        /// </summary>
        public bool SameMediaIdAndSize(LantavoPrintTask other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            else if (!other.PrintObjects.Any())
            {
                throw new ArgumentException("Print task is empty", "other");
            }
            else if (!PrintObjects.Any())
            {
                throw new InvalidOperationException("Print task is empty");
            }

            var otherPrintObject = other.PrintObjects.First();
            var currentPrintObject = PrintObjects.First();

            return otherPrintObject.MediaId == currentPrintObject.MediaId
                && otherPrintObject.MediaSizeId == currentPrintObject.MediaSizeId;
        }

        public override string ToString()
        {
            return string.Format(
                CultureInfo.InvariantCulture, 
                "(Id={0}, PrinterJobId={1})", 
                this.Id, 
                this.PrinterJobId);
        }

        /// <summary>
        /// Shared by all instances and never reset, so ids keep rising for the life of the process.
        /// </summary>
        private static long _currentPrintTaskId = 1L;
        private long _jobId = -1L;
                
        /// <summary>
        /// Determines the job identifier if all print objects have the same ID, otherwise the return value will be -1.
        /// </summary>
        private void GetUnitaryJobId()
        {
            if (PrintObjects != null && PrintObjects.Any())
            {
                var tempJobId = PrintObjects.First().JobId;
                foreach (LantavoPrintObject printObject in PrintObjects)
                {
                    if (printObject.JobId != tempJobId)
                    {
                        tempJobId = -1;
                        break;
                    }
                }

                _jobId = tempJobId;
            }
            else
            {
                _jobId = -1;
            }
        }

        private void FixupPrintSet(LantavoPrintSet previousValue)
        {
            // Contains is checked first so that an object missing from its list does not raise a
            // removal event.
            if (previousValue != null && previousValue.PrintTasks.Contains(this))
            {
                previousValue.PrintTasks.Remove(this);
            }

            // The Contains check stops a duplicate entry when the set's own handler already put
            // this task in its list.
            if (PrintSet != null && !PrintSet.PrintTasks.Contains(this))
            {
                PrintSet.PrintTasks.Add(this);
            }
        }

        /// <summary>
        /// Keeps LantavoPrintObject.PrintTask in step with this collection; a removed page is cleared
        /// only if it still points here.
        /// </summary>
        private void FixupPrintObjects(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (LantavoPrintObject item in e.NewItems)
                {
                    item.PrintTask = this;
                }
            }

            if (e.OldItems != null)
            {
                foreach (LantavoPrintObject item in e.OldItems)
                {
                    if (ReferenceEquals(item.PrintTask, this))
                    {
                        item.PrintTask = null;
                    }
                }
            }
        }
    }
}

/*
 * Holds one print set sent between client and server: an ordered list of print tasks plus options
 * for separator sheets between sets and jobs. The set and its tasks point at each other;
 * FixupCollection change events keep each task's PrintSet in step when tasks are added or removed.
 * JobId and PrintObjectCount are worked out from the tasks on every read. PrintingTime walks the
 * tasks in order and adds up an estimated time from the printer's speed table, covering page
 * delays, colour/mono and feeder changes and separator sheets. When the printer supports smart
 * speed printing, the same pass may decide that a run of mono tasks is quicker in colour and set
 * OverrideMonochromePrinting on those tasks, so the estimate also changes the tasks.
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
    /// Represents the LantavoPrintSet data transfer object (DTO).
    /// If adding new value types, set them nullable to ensure sending values of zero to the server.
    /// </summary>
    [DataContract(IsReference = true)]
    [KnownType(typeof(LantavoPrintTask))]
    public class LantavoPrintSet
    {
        /// <summary>
        /// Created lazily by the PrintTasks getter, so a deserialized or new set never returns a
        /// null list unless null is assigned.
        /// </summary>
        private Collection<LantavoPrintTask> _printTasks;

        /// <summary>
        /// Cache refreshed by GetUnitaryJobId on each JobId read; -1 means there are no tasks or
        /// the tasks have mixed job ids.
        /// </summary>
        private long _jobId = -1;

        [DataMember]
        public virtual long Id
        {
            get;
            set;
        }

        [DataMember]
        public virtual long PrinterId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="LantavoPrintSet" /> is collated.
        /// </summary>
        [DataMember]
        public virtual bool IsCollatedSet 
        { 
            get; 
            set; 
        }

        [DataMember]
        public virtual Collection<LantavoPrintTask> PrintTasks
        {
            // The first read creates a FixupCollection and hooks FixupPrintTasks, so adding a task
            // to the list sets that task's PrintSet to this set.
            get
            {
                if (_printTasks == null)
                {
                    FixupCollection<LantavoPrintTask> newCollection = new FixupCollection<LantavoPrintTask>();
                    newCollection.CollectionChanged += FixupPrintTasks;
                    _printTasks = newCollection;
                }

                return _printTasks;
            }

            // Moves the handler from the old collection to the new one. A plain Collection gets no
            // handler, so its tasks' back-links are not kept; tasks already in the assigned
            // collection raise no event and are not re-pointed here.
            set
            {
                if (!ReferenceEquals(_printTasks, value))
                {
                    FixupCollection<LantavoPrintTask> previousCollection = _printTasks as FixupCollection<LantavoPrintTask>;
                    if (previousCollection != null)
                    {
                        previousCollection.CollectionChanged -= FixupPrintTasks;
                    }

                    _printTasks = value;
                    FixupCollection<LantavoPrintTask> newCollection = value as FixupCollection<LantavoPrintTask>;
                    if (newCollection != null)
                    {
                        newCollection.CollectionChanged += FixupPrintTasks;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps LantavoPrintTask.PrintSet in step with membership: added tasks point here, and removed
        /// tasks are cleared only if they still point here, so a task already moved to another set
        /// keeps its new owner.
        /// </summary>
        private void FixupPrintTasks(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (LantavoPrintTask item in e.NewItems)
                {
                    item.PrintSet = this;
                }
            }

            if (e.OldItems != null)
            {
                foreach (LantavoPrintTask item in e.OldItems)
                {
                    if (ReferenceEquals(item.PrintSet, this))
                    {
                        item.PrintSet = null;
                    }
                }
            }
        }

        /// <summary>
        /// Worked out again on each read, so it reflects the current tasks.
        /// </summary>
        public long JobId
        {
            get
            {
                this.GetUnitaryJobId();
                return _jobId;
            }
        }

        public int PrintObjectCount
        {
            get
            {
                // Sums the print objects of every task on each read.
                return this.GetPrintObjectCount();
            }
        }

        /// <summary>
        /// The name of the <see cref="SpecialMultipagePsTreatment" /> property.
        /// </summary>
        public const string SpecialMultipagePsTreatmentPropertyName = "SpecialMultipagePsTreatment";

        private bool _specialMultipagePsTreatment = false;

        /// <summary>
        /// Gets or sets a value indicating whether [special multipage postscript treatment].
        /// </summary>
        [DataMember]
        public bool SpecialMultipagePsTreatment
        {
            get
            {
                return _specialMultipagePsTreatment;
            }

            set
            {
                if (value != _specialMultipagePsTreatment)
                {
                    _specialMultipagePsTreatment = value;
                }
            }
        }

        public const string DoPrintSetSeparatorPropertyName = "DoPrintSetSeparator";

        private bool _doPrintSetSeparator = false;

        /// <summary>
        /// Gets or sets a value indicating whether [do print set separator].
        /// </summary>
        [DataMember]
        public bool DoPrintSetSeparator
        {
            get
            {
                return _doPrintSetSeparator;
            }

            set
            {
                if (value != _doPrintSetSeparator)
                {
                    _doPrintSetSeparator = value;
                }
            }
        }

        public const string DoPrintJobSeparatorPropertyName = "DoPrintJobSeparator";

        private bool _doPrintJobSeparator;

        /// <summary>
        /// Gets or sets a value indicating whether [do print job separator].
        /// </summary>
        [DataMember]
        public bool DoPrintJobSeparator
        {
            get
            {
                return _doPrintJobSeparator;
            }

            set
            {
                if (value != _doPrintJobSeparator)
                {
                    _doPrintJobSeparator = value;
                }
            }
        }

        /// <summary>
        /// Defaults to 210 mm; PrintingTime raises it to at least the printer's minimum size before
        /// using it as a separator length.
        /// </summary>
        private double _separatorSheetHeight = 210.0;

        /// <summary>
        /// Gets or sets height of the separator sheet [mm].
        /// </summary>
        [DataMember(IsRequired = false)]
        public double SeparatorSheetHeight
        {
            get
            {
                return _separatorSheetHeight;
            }

            set
            {
                if (value != _separatorSheetHeight)
                {
                    _separatorSheetHeight = value;
                }
            }
        }

        /// <summary>
        /// In Increment mode PrintingTime sizes a separator as the preceding task's height plus
        /// SeparatorSheetHeight instead of the fixed height.
        /// </summary>
        private LantavoSeparatorSheetHeightMode _separatorSheetHeightMode;

        /// <summary>
        /// Gets or sets the separator sheet height increment mode.
        /// </summary>
        [DataMember(IsRequired = false)]
        public LantavoSeparatorSheetHeightMode SeparatorSheetHeightMode
        {
            get
            {
                return _separatorSheetHeightMode;
            }

            set
            {
                if (value != _separatorSheetHeightMode)
                {
                    _separatorSheetHeightMode = value;
                }
            }
        }

        /// <summary>
        /// Gets the total number of print objects.
        /// </summary>
        /// <returns>
        /// Total number of print objects.
        /// </returns>
        private int GetPrintObjectCount()
        {
            // Example: tasks with 2 and 3 print objects give 5.
            var printObjectCount = 0;
            foreach (LantavoPrintTask printTask in PrintTasks)
            {
                printObjectCount += printTask.PrintObjects.Count;                
            }

            return printObjectCount;
        }

        /// <summary>
        /// Determines the job identifier if all print objects have the same ID, otherwise the return value will be -1.
        /// </summary>
        private void GetUnitaryJobId()
        {
            // Example: task job ids 7, 7, 7 give 7; 7, 8, 7 give -1, and the loop stops at the
            // first mismatch.
            if (PrintTasks != null && PrintTasks.Any())
            {
                var tempJobId = PrintTasks.First().JobId;
                foreach (LantavoPrintTask printTask in PrintTasks)
                {
                    if (printTask.JobId != tempJobId)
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

        /// <summary>
        /// Calculates the time needed to print the set on the specified printer.
        /// </summary>
        /// <param name="printer">The printer.</param>
        /// <returns>TimeSpan, if this set can be printed without taking any error in account</returns>
        public TimeSpan PrintingTime(LantavoPrinterInfo printer)
        {
            // Only a null printer is rejected; missing speed data further down just leads to a
            // zero time.
            if (printer == null)
            {
                throw new ArgumentNullException("printer");
            }

            LantavoPrintTask previousPrintTask = null;
            var time = new TimeSpan(0L);
            LantavoOpenApiPrintSpeedEntry speedEntry = null;
            // If any level of the printer state is missing, or the set has no tasks, the method
            // returns zero.
            var speeds = printer?.PrinterStateInfo?.PrinterSpecific?.PrinterStatePrinterSpecificOpenApi?.Speed;
            if (speeds != null && PrintTasks.Any())
            {
                // minX is taken from the printer's MinimumSize.Y and serves as the lower bound for
                // every page and separator length.
                var minX = printer.MinimumSize.Y;
                // Default separator length: for example SeparatorSheetHeight 210, minimum 100 and
                // PageGap 5 give max(210, 100) + 5 = 215.
                var height = Math.Max(SeparatorSheetHeight, minX) + speeds.PageGap;

                // Converting mono tasks to colour is considered only when the printer reports
                // SmartPrintingOnWarmUp, has SmartSpeedPrinting switched on and supports colour.
                var isColorMonoChangeSupported =
                    printer.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Status.SpecialFunctionAvailable.HasFlag(LantavoOpenApiSpecialFunction.SmartPrintingOnWarmUp)
                    && printer.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Setting.SmartSpeedPrinting
                    && printer.PrinterDescription.SupportsColor;

                // State for the current run of consecutive mono tasks: the tasks themselves, their
                // total time at colour speed and their total time at mono speed.
                List<LantavoPrintTask> monochromePrintTaskSet = new List<LantavoPrintTask>();
                TimeSpan colorTimeForMonoConversion = new TimeSpan(0L);
                TimeSpan monoPrintTimeForMonoConversion = new TimeSpan(0L);
                // True when the current mono run comes after a colour task, so leaving colour
                // costs one extra depth change; it starts true only if the first task is colour.
                bool monoRunFollowsColor = PrintTasks.First().IsMonochrome == false; // start in color mode, connect monochrome modes
                
                foreach (var currentTask in this.PrintTasks)
                {
                    // Only the first print object of each task is used for delay, media, feeder
                    // and set number; a task with no objects makes First throw.
                    var printObject = currentTask.PrintObjects.First();
                    if (printObject.DelayForNextPage != -1)
                    {
                        // A value of -1 means no delay; otherwise it is scaled by 10,000 ticks,
                        // that is read as milliseconds, so 500 adds 0.5 s.
                        time += new TimeSpan(10000L * printObject.DelayForNextPage);
                    }

                    // Each task's length is raised to the printer minimum and has the page gap
                    // added; example: height 150, minimum 200, gap 10 give 210.
                    var currentItemHeight = Math.Max(currentTask.Height, minX) + speeds.PageGap;
                    var mediaTypeParameter = printObject.MediaPrintModeVersionPath?.MediaInfoVersion?.MediaType?.MediaTypeParameter;

                    // Entries are matched by the media type's invariant string against the path's
                    // MediaTypeParameter. With no match the task adds only its delay, and
                    // separator time for it is skipped.
                    speedEntry = speeds.PrintSpeed.FirstOrDefault(
                        x => x.MediaType.ToString(CultureInfo.InvariantCulture) == mediaTypeParameter);

                    int speed = 0;
                    if (speedEntry != null)
                    {
                        speed = currentTask.IsMonochrome ? speedEntry.MonoSpeed : speedEntry.ColorSpeed;
                        
                        var lineTime = new TimeSpan(0);
                        if (speed != 0)
                        {
                            // Length divided by speed gives seconds, turned into ticks (10,000,000
                            // per second); example: 1000 / 50 = 20 s.
                            lineTime = new TimeSpan(Convert.ToInt64(Math.Round((currentItemHeight / (double)speed) * 10000000)));
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("Speed for media {0} in {1} is zero!", mediaTypeParameter, currentTask.IsMonochrome ? "mono" : "color");
                        }

                        if (isColorMonoChangeSupported)
                        {
                            if (currentTask.IsMonochrome)
                            {
                                // A mono task only adds to the run here; whether to convert the
                                // run is decided when the next colour task arrives or after the
                                // loop.
                                monochromePrintTaskSet.Add(currentTask);
                                // Time this mono task would take at colour speed; a zero
                                // ColorSpeed adds no colour time.
                                var monoPrintTimeForMonoConversionAddition = speedEntry.ColorSpeed != 0
                                    ? new TimeSpan(Convert.ToInt64(Math.Round(currentItemHeight / speedEntry.ColorSpeed * 10000000)))
                                    : new TimeSpan(0L);
                                colorTimeForMonoConversion = colorTimeForMonoConversion.Add(monoPrintTimeForMonoConversionAddition);
                                monoPrintTimeForMonoConversion = monoPrintTimeForMonoConversion.Add(lineTime);
                            }
                            else if (monochromePrintTaskSet.Any())
                            {
                                // Gain from printing the run in colour: its extra time at mono
                                // speed plus the depth change back to colour. Example: mono 30 s,
                                // colour 25 s, change 10 s gives 15 s, or 25 s if the run followed
                                // colour.
                                double totalMonoConvertionOverhead = (monoPrintTimeForMonoConversion - colorTimeForMonoConversion).TotalSeconds + speeds.ColorDepthChangeTime; // change from comono to color mode

                                if (monoRunFollowsColor)
                                {                                    
                                    totalMonoConvertionOverhead += speeds.ColorDepthChangeTime; // change from color to comono mode
                                }

                                // A positive gain is taken off this colour task's time. Later
                                // separator time uses the colour speed, and every task in the run
                                // is marked to print in colour.
                                if (totalMonoConvertionOverhead > 0)
                                {
                                    lineTime -= new TimeSpan(Convert.ToInt64(Math.Round(totalMonoConvertionOverhead * 10000000)));
                                    speed = speedEntry.ColorSpeed;

                                    foreach (var task in monochromePrintTaskSet)
                                    {
                                        task.OverrideMonochromePrinting = true;
                                    }
                                }

                                // The run state is reset, and any later run follows this colour
                                // task.
                                monochromePrintTaskSet.Clear();
                                colorTimeForMonoConversion = new TimeSpan(0L);
                                monoPrintTimeForMonoConversion = new TimeSpan(0L);
                                monoRunFollowsColor = true;
                            }
                        }

                        // A depth change is charged whenever the colour mode differs from the
                        // previous task's mode, whether or not a run was converted above.
                        if (previousPrintTask != null && currentTask.IsMonochrome != previousPrintTask.IsMonochrome)
                        {
                            lineTime = lineTime.Add(new TimeSpan(0, 0, speeds.ColorDepthChangeTime)); // Change from mono to color printing
                        }

                        if (previousPrintTask != null)
                        {
                            // A feeder change is charged when the first objects differ in media
                            // id, media size or used feeder index.
                            if (!currentTask.SameMediaIdAndSize(previousPrintTask) || currentTask.PrintObjects.First().UsedFeederIndex != previousPrintTask.PrintObjects.First().UsedFeederIndex)
                            {
                                lineTime = lineTime.Add(new TimeSpan(0, 0, speeds.FeederChangeTime)); // change from roll 1 to 2 change from roll to sheet
                            }
                        }

                        time = time.Add(lineTime);

                        // Separator time needs a preceding task, a matched speed entry and a
                        // non-zero speed, and is added only where the first objects' SetNumber
                        // changes.
                        if (this.DoPrintSetSeparator && previousPrintTask != null && speedEntry != null && speed != 0)
                        {
                            if (this.SeparatorSheetHeightMode == LantavoSeparatorSheetHeightMode.Increment)
                            {
                                // Example for Increment mode: previous height 300, separator 210,
                                // minimum 100, gap 5 give 515. The value stays in height and is
                                // used again after the loop.
                                height = Math.Max(previousPrintTask.Height + this.SeparatorSheetHeight, minX) + speeds.PageGap;
                            }

                            if (printObject.SetNumber != previousPrintTask.PrintObjects.First().SetNumber)
                            {
                                time += new TimeSpan(Convert.ToInt64(Math.Round((height / (double)speed) * 10000000)));
                            }
                        }
                    }

                    previousPrintTask = currentTask;
                }

                // Handle the case where the set ends with monochromatic parts, which haven't been handled in the loop.
                if (monochromePrintTaskSet.Any() && monoRunFollowsColor)
                {
                    double totalMonoConvertionOverhead = (monoPrintTimeForMonoConversion - colorTimeForMonoConversion).TotalSeconds + speeds.ColorDepthChangeTime; // change from comono to color mode
                    if (totalMonoConvertionOverhead > 0)
                    {
                        time -= new TimeSpan(Convert.ToInt64(Math.Round(totalMonoConvertionOverhead * 10000000)));

                        foreach (var task in monochromePrintTaskSet)
                        {
                            // We can not handle this in DoPrint because we have no knowledge about the number of spooled pages.
                            task.OverrideMonochromePrinting = true;
                        }
                    }
                }

                // consider the separator height of the last set.
                if (speedEntry != null)
                {
                    // speedEntry here is whatever lookup the last task produced; if that task's
                    // media had no entry, no end separator or gap correction is applied.
                    var lastPrintTask = this.PrintTasks.Last();
                    int lastPrintTaskSpeed = lastPrintTask.IsMonochrome ? speedEntry.MonoSpeed : speedEntry.ColorSpeed;
                    if (lastPrintTaskSpeed != 0)
                    {
                        if (this.DoPrintJobSeparator)
                        {
                            if (this.SeparatorSheetHeightMode == LantavoSeparatorSheetHeightMode.Increment)
                            {
                                height = Math.Max(lastPrintTask.Height + this.SeparatorSheetHeight, minX) + speeds.PageGap;
                            }

                            // One job separator is added at the end, plus a set separator when the
                            // last task's first object has a SetNumber above 0.
                            time += new TimeSpan(Convert.ToInt64(Math.Round((height / lastPrintTaskSpeed) * 10000000)));

                            if (this.DoPrintSetSeparator && lastPrintTask.PrintObjects.First().SetNumber > 0)
                            {
                                time += new TimeSpan(Convert.ToInt64(Math.Round((height / lastPrintTaskSpeed) * 10000000)));
                            }
                        }

                        // consider the one page too long already calculated inside the loop
                        time -= new TimeSpan(Convert.ToInt64(Math.Round((Convert.ToDouble(speeds.PageGap) / lastPrintTaskSpeed) * 10000000)));
                    }
                }
            }

            return time;
        }
    }
}

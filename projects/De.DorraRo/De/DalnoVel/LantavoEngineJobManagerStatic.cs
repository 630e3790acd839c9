namespace De.DalnoVel
{
    using De.DorraRo;
    using De.DorraRo.Model;
    using De.Lantavo.Printer;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    ///     Contains functions for preparing print objects, print tasks and print sets of a job.
    /// </summary>
    public static class LantavoEngineJobManagerStatic
    {
    #region Public Methods

    /// <summary>
    ///     Re-calculate the scaling and placement of everything in the job
    ///     Used after a certain set of changes
    /// </summary>
    /// <param name="jobItem">Job to recalculate everything for</param>
    public static void RefreshScalingPlacement(LantavoJobItem jobItem)
    {
        if (jobItem == null)
        {
            throw new ArgumentNullException("jobItem");
        }

        // The false argument is passed on unchanged to every area of the job.
        foreach (LantavoJobArea jobArea in jobItem.AllJobAreas())
        {
            jobArea.CalculateEffectiveScalingPlacement(false);
        }
    }

    #endregion

    /// <summary>
    ///     Gets a list of printtasks, which contains all printobjects to be printed.
    /// </summary>
    /// <param name="printObjects"> The printobjects. </param>
    /// <param name="jobItem"> The job item. </param>
    /// <param name="printerMaximumHeight"> Maximum length in milimeter of a print. </param>
    /// <param name="workflowSetting"> </param>
    /// <returns> List of printtasks. </returns>
    public static IReadOnlyList<LantavoPrintTask> CreatePrintTasks(
        IEnumerable<LantavoPrintObject> printObjects,
        LantavoJobItem jobItem,
        double printerMaximumHeight,
        LantavoWorkflowSetting workflowSetting)
    {
        // Missing input gives null rather than an exception. Callers must check for it.
        if ((jobItem == null) || (printObjects == null) || (workflowSetting == null))
        {
            return null;
        }

        // create an initial collection of all print tasks
        // this also contains all information on which panel needs to be printed where,
        // and which panels can be ganged
        IReadOnlyList<LantavoPrintTask> newPrintTasks = SplitCompatiblePrintObjects(printObjects);

        // if the job has to be collated
        // the collection has to be split, so that it contains information
        // in what sets all panels have to be printed
        if (jobItem.SetCollate && (jobItem.SetCount > 1))
        {
            // Splitting by set only happens for collated jobs with more than one set. Otherwise
            // tasks stay grouped by panel across all sets.
            newPrintTasks = SplitPrintTasksBySetNumber(newPrintTasks);
        }

        CreatePrintSet(newPrintTasks, jobItem, 0, printObjects.Count(), workflowSetting);

        LantavoPrintSetting maximumPrintSetting = jobItem.PrintSetting.DeepClone();
        // The smaller of the job limit and the printer limit is used, so the nester never builds
        // a print longer than the printer can output; a limit of zero or less means no limit, so
        // the other one applies. The job's own setting stays unchanged because it is a clone.
        maximumPrintSetting.MaximumHeight = (maximumPrintSetting.MaximumHeight > 0) && (printerMaximumHeight > 0)
            ? Math.Min(maximumPrintSetting.MaximumHeight, printerMaximumHeight)
            : Math.Max(maximumPrintSetting.MaximumHeight, printerMaximumHeight);

        newPrintTasks = LantavoNester.PlacePrintObjects(newPrintTasks, maximumPrintSetting, workflowSetting.RollWidthTolerance);

        return newPrintTasks;
    }

    /// <summary>
    ///     Gets a printset, which summarizes several printtasks.
    /// </summary>
    /// <param name="printTasks"> The printTasks. </param>
    /// <param name="jobItem"> The job item. </param>
    /// <param name="printerId"> The printer Id. </param>
    /// <param name="printObjectsCount"> The print objects count. </param>
    /// <param name="workflowSetting"> </param>
    /// <returns> The printset. </returns>
    public static LantavoPrintSet CreatePrintSet(
        IEnumerable<LantavoPrintTask> printTasks,
        LantavoJobItem jobItem,
        long printerId,
        int printObjectsCount,
        LantavoWorkflowSetting workflowSetting)
    {
        if ((jobItem == null) || (printTasks == null) || (workflowSetting == null))
        {
            return null;
        }

        LantavoPrintSet nestingSet = new LantavoPrintSet();

        // The id comes from the current tick count. It is unique only as long as two sets are
        // never created in the same tick.
        nestingSet.Id = DateTime.Now.Ticks;
        nestingSet.DoPrintJobSeparator = jobItem.DoPrintJobSeparator;
        // Set separators apply only to collated jobs, because only those are printed set by set.
        nestingSet.DoPrintSetSeparator = jobItem.DoPrintSetSeparator && jobItem.SetCollate;
        nestingSet.SeparatorSheetHeightMode = workflowSetting.SeparatorSheetHeightMode;
        nestingSet.SeparatorSheetHeight = workflowSetting.SeparatorSheetHeight;

        nestingSet.PrinterId = printerId;

        nestingSet.IsCollatedSet = jobItem.SetCollate;

        // This uses JobFiles[0], so it expects at least one job file. It is true only for hot
        // folder jobs whose first file is PostScript and that produce more than one print object.
        nestingSet.SpecialMultipagePsTreatment = jobItem.JobCreatorType.HasFlag(LantavoClientTypes.HotFolders) 
            && jobItem.JobFiles[0].FileDetail.FileType == LantavoFileType.PostScript 
            && printObjectsCount > 1;

        foreach (LantavoPrintTask printTask in printTasks)
        {
            nestingSet.PrintTasks.Add(printTask);
        }

        switch (jobItem.JobOrdering)
        {
            case LantavoJobOrdering.ReversedPageOrder:
                // For collated jobs the order is reversed inside each set, so the sets themselves
                // keep their order. Uncollated jobs are reversed as a whole.
                if (jobItem.SetCollate)
                {
                        nestingSet.PrintTasks = LantavoPrintTask.ReversePrintTasksWithinSet(nestingSet.PrintTasks);
                }
                else
                {
                        nestingSet.PrintTasks.ReverseCollection();
                }

                break;
            case LantavoJobOrdering.FirstPageOnTop:
                nestingSet.PrintTasks =
                    LantavoPrintTask.ReorderPrintTaskForFirstPageOnTop(nestingSet.PrintTasks.ToList(), jobItem.SetCollate);
                break;
            case LantavoJobOrdering.FirstPageOnTopAndReversed:
                
                // The first page on top reordering is applied first, and the reversal is applied
                // to its result. Swapping these steps can give a different order.
                nestingSet.PrintTasks =
                    LantavoPrintTask.ReorderPrintTaskForFirstPageOnTop(nestingSet.PrintTasks.ToList(), jobItem.SetCollate);

                if (jobItem.SetCollate)
                {
                    nestingSet.PrintTasks = LantavoPrintTask.ReversePrintTasksWithinSet(nestingSet.PrintTasks);
                }
                else
                {
                    nestingSet.PrintTasks.ReverseCollection();
                }

                break;
            case LantavoJobOrdering.NormalPageOrder:
                break;
        }

        return nestingSet;
    }

    public static LantavoPrintObject CreatePrintObject(
        LantavoJobObject jobObject,
        LantavoJobPanel jobPanelFallback,
        LantavoInstalledPrinter printer,
        LantavoHostPrinterSetting hostPrinterSetting)
    {
        if (jobObject == null)
        {
            LantavoTracer.TraceError("Can't create print object, because job object is null.");
            return null;
        }
        if (hostPrinterSetting == null)
        {
            LantavoTracer.TraceError("Can't create print object, because hostPrinterSetting is null.");
            return null;
        }
        if (printer == null)
        {
            LantavoTracer.TraceError("Can't create print object, because printer is null.");
            return null;
        }

        // The job object's own panel wins, and the fallback is used only when that is null.
        // SetScalingPlacementToPrintObject repeats this lookup itself.
        LantavoJobPanel jobPanel = jobObject.JobPanel ?? jobPanelFallback;
        if (jobPanel == null)
        {
            LantavoTracer.TraceError("Can't create print object, because job panel is null.");
            return null;
        }

        LantavoJobArea jobArea = jobPanel.JobArea;
        if (jobArea == null)
        {
            LantavoTracer.TraceError("Can't create print object, because job area is null.");
            return null;
        }

        LantavoPrintObject printObject = new LantavoPrintObject();
        // Argument errors, including the too-large case from the host length check, are logged and
        // turned into a null return instead of being thrown.
        try
        {
            SetScalingPlacementToPrintObject(printObject, jobObject, jobPanelFallback, printer, hostPrinterSetting);
        }
        catch (ArgumentNullException ex)
        {
            LantavoTracer.TraceException(ex, "Can't create print object");
            return null;
        }
        catch (ArgumentException ex)
        {
            LantavoTracer.TraceException(ex, "Can't create print object");
            return null;
        }

        printObject.SetNumber = jobObject.SetNumber;
        printObject.CopyNumber = jobObject.CopyNumber;
        printObject.JobPanelId = jobPanel.Id;
        printObject.PrintSetting = jobArea.PrintSetting;
        printObject.RequestedFeederType = jobArea.RequestedFeederType;
        printObject.MediaSizeId = jobArea.RequestedFeederMediaSizeId;

        // The roll width is set only when the requested media size is known to the printer.
        // Otherwise it keeps its default.
        LantavoMediaSize mediaSize = printer.PrinterStateInfo.MediaSizes.MediaSizes.FirstOrDefault(x => x.Id == jobArea.RequestedFeederMediaSizeId);
        if(mediaSize != null)
        {
            printObject.RollWidth = mediaSize.X;
        }

        // Extra scale factors start at 1, so only the scaling from the placement applies.
        printObject.AdditionalScaleFactorX = 1.0d;
        printObject.AdditionalScaleFactorY = 1.0d;
        printObject.PrintQualitySetting.ColorMode = jobArea.CalculateEffectiveColorMode();
        printObject.MediaPrintModeVersionPath = new LantavoMediaPrintModeVersionPath();
        printObject.MediaPrintModeVersionPath.MediaInfoVersion = new LantavoMediaInfoVersion();
        // The media type is cloned, or stays null when there is no media info subset, so later
        // changes to the print object do not touch the job area.
        printObject.MediaPrintModeVersionPath.MediaInfoVersion.MediaType =
            jobArea
            .UnitaryMediaInfoSubset?
            .MediaType?
            .DeepClone();
        printObject.DelayForNextPage = jobArea.EffectiveScalingPlacement.OutputDelayForNextPage;

        return printObject;
    }

    /// <summary>
    ///     Splits the print objects into print tasks. If the nestmode of a print object is set to separate panels,
    ///     it is added to an existing print task whose print objects belong to the same job panel,
    ///     otherwise every print object gets a print task of its own.
    /// </summary>
    /// <param name="printObjects"></param>
    /// <returns></returns>
    private static IReadOnlyList<LantavoPrintTask> SplitCompatiblePrintObjects(IEnumerable<LantavoPrintObject> printObjects)
    {
        List<LantavoPrintTask> printTasks = new List<LantavoPrintTask>();
        foreach (LantavoPrintObject printObject in printObjects)
        {
            LantavoPrintTask nestingPrintTask = null;
            // Only objects in SeparatePanels mode join an existing task with the same job panel.
            // Any other object always gets a task of its own.
            if (printObject.PrintSetting.NestingMode == LantavoNestMode.SeparatePanels)
            {
                // First() is safe here because every task is created together with its first
                // object.
                nestingPrintTask =
                    printTasks.FirstOrDefault(x => x.PrintObjects.First().JobPanelId == printObject.JobPanelId);
            }

            if (nestingPrintTask == null)
            {
                nestingPrintTask = new LantavoPrintTask();
                printTasks.Add(nestingPrintTask);
            }

            nestingPrintTask.PrintObjects.Add(printObject);
        }
        return printTasks;
    }

    /// <summary>
    ///     Splits the list of print tasks, so that each list contains print tasks from the same set only
    /// </summary>
    /// <param name="printTasks"> </param>
    /// <returns> </returns>
    private static IReadOnlyList<LantavoPrintTask> SplitPrintTasksBySetNumber(IEnumerable<LantavoPrintTask> printTasks)
    {
        List<LantavoPrintTask> newList = new List<LantavoPrintTask>();

        int printSetNumber = 0;
        bool removedAnyPrintObjects;

        // Each pass moves the objects of one set number, counting up from 0, into new tasks. Each
        // source task then holds only later sets. The loop ends after the first pass that leaves
        // no source task with objects, so new tasks come out ordered by set and then by original
        // task. The source tasks are emptied as a side effect.
        do
        {
            removedAnyPrintObjects = false;
            foreach (LantavoPrintTask printTask in printTasks)
            {
                List<LantavoPrintObject> objectsInSet = printTask.PrintObjects.Where(x => x.SetNumber == printSetNumber).ToList();
                if (objectsInSet.Any())
                {
                    LantavoPrintTask newPrintTask = new LantavoPrintTask();
                    foreach (LantavoPrintObject printObject in objectsInSet)
                    {
                        newPrintTask.PrintObjects.Add(printObject);
                        printTask.PrintObjects.Remove(printObject);
                    }
                    newList.Add(newPrintTask);
                }
                // The flag is true while any source task still holds objects from higher set
                // numbers. Set numbers with no objects are simply skipped.
                removedAnyPrintObjects |= printTask.PrintObjects.Any();
            }

            printSetNumber++;

        } while (removedAnyPrintObjects);

        return newList;
    }

    /// <summary>
    ///     Sets the position and scaling of the print object according to the effective scaling and placement of the jobitem.
    ///     If jobobject.jobpanel is null the provided jobpanel definition is used instead
    /// </summary>
    /// <param name="printObject"> print object that is to be expanded with the scaling and positioning </param>
    /// <param name="jobObject">
    ///     job object that is being printed, used to locate the jobpanel and to store the effective
    ///     rotation
    /// </param>
    /// <param name="jobPanelFallback"> stand in for jobobject.jobpanel, only needed when it hasn't been included in the jobobject </param>
    /// <param name="usedPrinter"> printer the position and scaling is being prepared for </param>
    public static void SetScalingPlacementToPrintObject(
        LantavoPrintObject printObject,
        LantavoJobObject jobObject,
        LantavoJobPanel jobPanelFallback,
        LantavoInstalledPrinter usedPrinter,
        LantavoHostPrinterSetting hostPrinterSetting,
        Action<long, LantavoProcessingStatuses, DateTime?> updateJobObjectStatus = null)

    {
        if (printObject == null)
        {
            throw new ArgumentNullException("printObject");
        }
        if (jobObject == null)
        {
            throw new ArgumentNullException("jobObject");
        }
        if (hostPrinterSetting == null)
        {
            throw new ArgumentNullException("hostPrinterSetting");
        }
        if (usedPrinter == null)
        {
            throw new ArgumentNullException("usedPrinter");
        }

        LantavoJobPanel jobPanel = jobObject.JobPanel ?? jobPanelFallback;
        if (jobPanel == null)
        {
            throw new ArgumentException("JobPanel not found.");
        }
        LantavoJobArea jobArea = jobPanel.JobArea;
        if (jobArea == null)
        {
            throw new ArgumentException("JobArea not found.");
        }
        LantavoJobItem jobItem = jobArea?.JobPage?.JobFile?.JobItem;
        if (jobItem == null)
        {
            throw new ArgumentException("JobItem not found.");
        }
        
        bool isStampers = jobItem.JobType.HasAny(LantavoJobTypes.Stamper | LantavoJobTypes.Engraver);
        
        printObject.PrintPosition = new LantavoMillimeterPosition();

        // The rotation is stored on the job object as well as on the print object, so the job
        // object records what was printed.
        jobObject.EffectiveRotation = jobArea.EffectiveScalingPlacement.OutputRotation;
        printObject.EffectiveRotation = jobObject.EffectiveRotation;
        bool rotated = printObject.EffectiveRotation == LantavoRotation.Rotation090 || printObject.EffectiveRotation == LantavoRotation.Rotation270;

        printObject.Scaling = jobArea.EffectiveScalingPlacement.ScalingFactor;
        printObject.AnchorRoll = jobArea.EffectiveScalingPlacement.OutputAnchorRoll;
        printObject.WhiteBorder.CopyContent(jobArea.EffectiveScalingPlacement.OutputWhiteBorder);
                
        printObject.AreaRectangle = jobArea.EffectiveAbsoluteRectangle;
        printObject.PanelRectangle = jobPanel.ScaledAbsoluteRectangle;
  
        // Unless horizontal panels are cropped, the border taken from the scaling placement is
        // replaced. It becomes empty, or takes the printer's default margins when printer margins
        // are not cropped.
        if (jobArea.PanelSetting.HorizontalPanelMode != LantavoPanelMode.Crop)
        {
            printObject.WhiteBorder = new LantavoMillimeterBorder();

            if (!jobArea.PlacementSetting.DoCropOnPrinterMargins)
            {
                printObject.WhiteBorder.UpdateFrom(usedPrinter.PrinterMillimeterBorder(jobArea.PlacementSetting.DoCropOnPrinterMargins ? LantavoMarginType.Hardware : LantavoMarginType.Default));
            }
        }

        // The host margin stays zero for printers that are not host printers. The additions below
        // then leave the borders unchanged.
        LantavoMillimeterBorder hostCropMargin = new LantavoMillimeterBorder(0);

        if (usedPrinter.IsHostPrinter)
        {
#pragma warning disable 612
            // Stamper and engraver jobs use the copy lead and trail values. All other jobs use the
            // print values.
            if (isStampers)
            {
                hostCropMargin.Top = hostPrinterSetting.MasterLeadCopy;
                hostCropMargin.Bottom = hostPrinterSetting.MasterTrailCopy;
            }
            else
            {
                hostCropMargin.Top = hostPrinterSetting.MasterLeadPrint;
                hostCropMargin.Bottom = hostPrinterSetting.MasterTrailPrint;
            }
#pragma warning restore 612
        }

        // Host lead and trail margins are added before the negative check. A host margin can
        // therefore offset a negative placement border, or push a border below zero.
        printObject.WhiteBorder.Top += hostCropMargin.Top;
        printObject.WhiteBorder.Bottom += hostCropMargin.Bottom;

        LantavoMillimeterBorder negativeWhiteBorder = new LantavoMillimeterBorder();

        // A negative top or bottom border cannot be printed as white space. Its amount is moved
        // into negativeWhiteBorder and the border is clamped to zero. For example, a top of -3 mm
        // becomes a border of 0 and trims 3 mm from the panel.
        if (printObject.WhiteBorder.Top < 0)
        {
            negativeWhiteBorder.Top = -printObject.WhiteBorder.Top;
            printObject.WhiteBorder.Top = 0;
        }
        if (printObject.WhiteBorder.Bottom < 0)
        {
            negativeWhiteBorder.Bottom = -printObject.WhiteBorder.Bottom;
            printObject.WhiteBorder.Bottom = 0;
        }

        // The clamped amounts are measured in output orientation. Rotating them counterclockwise
        // by the effective rotation maps them onto the panel's own edges before they are
        // subtracted.
        negativeWhiteBorder.RotateCounterclockwise(printObject.EffectiveRotation);
        printObject.PanelRectangle.SubtractBorder(negativeWhiteBorder);

        if (usedPrinter.IsHostPrinter)
        {
            // check to see if the new print size still fits
            double lengthLeft;

            // With a 90 or 270 degree rotation the panel width runs along the feed direction. The
            // width plus the left and right borders is then the printed length. Otherwise the
            // height plus top and bottom is used.
            if (rotated)
            {
                lengthLeft = hostPrinterSetting.MaximumImageLength -
                              (
                                  printObject.PanelRectangle.Size.Width +
                                  printObject.WhiteBorder.Left +
                                  printObject.WhiteBorder.Right
                                  );
            }
            else
            {
                lengthLeft = hostPrinterSetting.MaximumImageLength -
                              (
                                  printObject.PanelRectangle.Size.Height +
                                  printObject.WhiteBorder.Top +
                                  printObject.WhiteBorder.Bottom
                                  );
            }

            // A MaximumImageLength of zero or less disables the length check. lengthLeft is
            // negative by the amount of the overrun. For example, a 1000 mm limit and a 1040 mm
            // print give -40.
            if (hostPrinterSetting.MaximumImageLength > 0 && lengthLeft < 0)
            {
                switch (hostPrinterSetting.MaximumImageLengthBehavior)
                {
                        // No instruction.
                    case LantavoMaximumImageLengthBehavior.Default:
                    case LantavoMaximumImageLengthBehavior.SkipPrint:
                        break;
                    // Adding the negative lengthLeft shrinks the panel along the feed direction
                    // until it fits exactly. In the example above, 40 mm is removed from the
                    // panel.
                    case LantavoMaximumImageLengthBehavior.AutoScale:
                        if (rotated)
                        {
                            printObject.PanelRectangle.Size.Width += lengthLeft;
                        }
                        else
                        {
                            printObject.PanelRectangle.Size.Height += lengthLeft;
                        }
                        break;
                    // The status is set and reported through the optional callback before the
                    // throw. The caller therefore sees Warning_ImageTooLarge even though no print
                    // object is produced. CreatePrintObject catches this ArgumentException and
                    // returns null.
                    case LantavoMaximumImageLengthBehavior.CompletePrint:
                        jobObject.FinishedAt = DateTime.Now;
                        jobObject.Status = LantavoProcessingStatuses.Warning_ImageTooLarge;

                        if (updateJobObjectStatus != null)
                        {
                            updateJobObjectStatus(jobObject.Id, jobObject.Status, jobObject.FinishedAt);
                        }

                        throw new ArgumentException("Print to large");

                    case LantavoMaximumImageLengthBehavior.StopPrinter:
                        // Stop print job.
                        throw new ArgumentException("Print to large - should be halted already");
                }
            }
        }
    }
    }
}

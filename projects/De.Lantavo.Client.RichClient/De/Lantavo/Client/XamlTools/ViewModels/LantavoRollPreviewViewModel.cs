/*
 * Builds the roll preview for the current job item. It keeps the printable panels whose areas
 * match the selected feeder's media, size and feeder type, and turns them into print objects,
 * print tasks and a print set through the engine job manager. It then shifts each task's objects
 * sideways to match the roll anchor and pairs each object with its job panel. It returns null when
 * there is no job item or feeder, when the size or feeder type is missing, or when no print tasks
 * come back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.RichClient;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.DorraRo;
using De.DalnoVel;
using De.DorraRo.Model;
using De.Lantavo.Printer;
using Ninject;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    public class LantavoRollPreviewViewModel : LantavoRollPreviewViewModelBase
    {
        /// <summary>
        /// Both view models are read from static locator properties on every access rather than
        /// injected through the constructor.
        /// </summary>
        public override LantavoHostPrinterViewModel HostPrinterViewModel => LantavoViewModelLocator.HostPrinterViewModelStatic;
        
        public override LantavoClientJobCreatorViewModelBase JobCreatorViewModel => LantavoViewModelLocator.ClientJobCreatorViewModelStatic;

        [Inject]
        public LantavoRollPreviewViewModel(ILantavoSettingController settingController)
            : base(settingController)
        {
        }

        protected override IEnumerable<IEnumerable<LantavoRollPreviewObject>> DetermineRollPreviewObjects()
        {
            var jobItem = JobCreatorViewModel.CurrentJobItem;
            if (jobItem == null || SelectedFeeder == null)
            {
                return null;
            }

            // Runs before any panel is filtered or turned into a print object, so those steps see
            // the recalculated placement of every job area.
            RefreshScalingPlacement(jobItem);

            // The media identifier may be null and is passed to IsRequested as it is; only the
            // size and the feeder type must be present.
            var mediaIdentifier = SelectedFeeder?.SelectedMediaInfoSubset?.Identifier;
            var mediaSizeId = SelectedFeeder?.SelectedSize.Id;
            var feederType = SelectedFeeder?.Feeder.Type;
            // The preview is abandoned when the media size or the feeder type is null, because
            // the .Value reads below need both.
            if (mediaSizeId == null || feederType == null)
            {
                return null;
            }

            var hostPrinterSetting = SettingController.Setting.HostPrinterSetting;
            var hostPrinter = HostPrinterViewModel.HostPrinter;
            // Skips placeholder pages and null areas. This is a deferred query, so its filters run
            // again each time jobPanels is enumerated: when print objects are built and on every
            // panel lookup in DetermineRollPreviewObject.
            var jobPanels = jobItem.JobPages.Where(jp => !jp.IsPlaceholderItem).SelectMany(jp => jp.JobAreas)
                                   .Where(ja => ja != null && IsRequested(ja, mediaIdentifier, mediaSizeId.Value, feederType.Value))
                                   .SelectMany(ja => ja.JobPanels)
                                   .Where(jq => jq.IsPrintable(hostPrinterSetting));

            var printObjects = jobPanels.SelectMany(jp => jp.CreateJobObjects(jobItem.SetCount)
                                                            .Select(jo => LantavoEngineJobManagerStatic.CreatePrintObject(jo, jp, hostPrinter, hostPrinterSetting)))
                                        .Where(x => x != null)
                                        .ToList();

            // The printer limit is narrowed only by a positive setting; for example, a printer
            // maximum of 5000 and a setting of 3000 give 3000, while a setting of 0 keeps 5000.
            var maximumImageLength = hostPrinter.MaximumSize.Y;
            if (SettingController.Setting.HostPrinterSetting.MaximumImageLength > 0d)
            {
                maximumImageLength = Math.Min(maximumImageLength, SettingController.Setting.HostPrinterSetting.MaximumImageLength);
            }

            var generatedPrintTasks = LantavoEngineJobManagerStatic.CreatePrintTasks(printObjects, jobItem, maximumImageLength, SettingController.Setting.WorkflowSetting);
            // The number of print objects is passed along with the tasks built just above.
            var generatedPrintSet = LantavoEngineJobManagerStatic.CreatePrintSet(generatedPrintTasks, jobItem, hostPrinter.Id, printObjects.Count, SettingController.Setting.WorkflowSetting);
            return DetermineRollPreviewObjectsFrom(generatedPrintSet, jobPanels);
        }

        private static void RefreshScalingPlacement(LantavoJobItem jobItem)
        {
            foreach (var jobArea in jobItem.AllJobAreas())
            {
                jobArea.CalculateEffectiveScalingPlacement(false);
            }
        }

        private static IEnumerable<IEnumerable<LantavoRollPreviewObject>> DetermineRollPreviewObjectsFrom(LantavoPrintSet printSet, IEnumerable<LantavoJobPanel> jobPanels)
        {
            return DetermineRollPreviewObjects(printSet?.PrintTasks, jobPanels);
        }

        /// <summary>
        /// Aligns each non-empty task on the roll, then maps its objects to preview objects; the
        /// first object's roll width and anchor apply to the whole task.
        /// </summary>
        private static IEnumerable<IEnumerable<LantavoRollPreviewObject>> DetermineRollPreviewObjects(IEnumerable<LantavoPrintTask> printTasks, IEnumerable<LantavoJobPanel> jobPanels)
        {
            if (printTasks == null)
            {
                return null;
            }

            foreach (var printTask in printTasks)
            {
                var hasPrintObjects = printTask?.PrintObjects?.Any();
                if (hasPrintObjects == true)
                {
                    var printObjectsWidthSum = printTask.PrintObjects.Select(po => po.SizeForNesting.Width).Sum();
                    var firstPrintObject = printTask.PrintObjects.First();
                    var rollWidth = firstPrintObject.RollWidth;
                    // The right edge of the rightmost object, which is the width used by the
                    // alignment below.
                    var maxPosLeft = printTask.PrintObjects.Select(x => x.SizeForNesting.Width + x.PrintPosition.Left).Max();
                    var header = firstPrintObject.AnchorRoll;
                    double deltaX;
                    switch (header)
                    {
                        case LantavoAnchorRoll.Start:
                            deltaX = 0;
                            break;
                        case LantavoAnchorRoll.Center:
                            // Example: with a roll width of 1000 and a right edge of 800, Center
                            // shifts by 100, End by 200 and Start by 0.
                            deltaX = (rollWidth - maxPosLeft) / 2;
                            break;
                        case LantavoAnchorRoll.End:
                            deltaX = rollWidth - maxPosLeft;
                            break;
                        default:
                            deltaX = 0;
                            break;
                    }
                    foreach (var printObject in printTask.PrintObjects)
                    {
                        // This changes the print objects' positions in place, so the shifted
                        // values are the ones copied into the preview objects.
                        printObject.PrintPosition.Left += deltaX;
                    }
                }
            }

            // A null task yields a null inner sequence, and the inner mapping runs lazily each
            // time it is enumerated.
            return printTasks.Select(pt => pt?.PrintObjects?.Select(po => DetermineRollPreviewObject(po, jobPanels)));
        }

        /// <summary>
        /// Matches the object to its panel by JobPanelId and returns null for a null object or an
        /// unknown id, so inner sequences may contain nulls.
        /// </summary>
        private static LantavoRollPreviewObject DetermineRollPreviewObject(LantavoPrintObject printObject, IEnumerable<LantavoJobPanel> jobPanels)
        {
            if (printObject == null)
            {
                return null;
            }

            var jobPanel = jobPanels.FirstOrDefault(jp => jp.Id == printObject.JobPanelId);
            if (jobPanel == null)
            {
                return null;
            }

            return new LantavoRollPreviewObject(jobPanel, printObject.PrintPosition, printObject.SizeForNesting,
                                            printObject.CopyNumber, printObject.SetNumber);
        }
    }
}

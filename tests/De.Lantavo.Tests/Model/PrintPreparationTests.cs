using System.Linq;
using De.DalnoVel;
using De.DorraRo.Model;
using Xunit;

namespace De.Lantavo.Tests.Model
{
    /// <summary>
    /// Preparing a job for the printer: print tasks nested on the roll, and the effective scaling
    /// and placement of an area.
    /// </summary>
    public class PrintPreparationTests
    {
        private static LantavoPrintObject CreatePrintObject(double width, double height)
        {
            return new LantavoPrintObject
            {
                PanelRectangle = new LantavoMillimeterRectangle(0, 0, width, height),
                WhiteBorder = new LantavoMillimeterBorder(),
                RollWidth = 1000,
                MediaPrintModeVersionPath = new LantavoMediaPrintModeVersionPath { MediaId = 7 },
                PrintSetting = new LantavoPrintSetting { NestingMode = LantavoNestMode.NestLikeDocuments },
            };
        }

        [Fact]
        public void NestedDocumentsShareTheRollUntilThePrinterMaximumLengthIsReached()
        {
            var jobItem = new LantavoJobItem();
            jobItem.PrintSetting.NestingMode = LantavoNestMode.NestLikeDocuments;
            var printObjects = new[] { CreatePrintObject(400, 300), CreatePrintObject(400, 300), CreatePrintObject(400, 300), CreatePrintObject(400, 800) };

            var printTasks = LantavoEngineJobManagerStatic.CreatePrintTasks(printObjects, jobItem, 1000, new LantavoWorkflowSetting());

            Assert.Equal(2, printTasks.Count);
            var positions = printTasks[0].PrintObjects.Select(x => (x.PrintPosition.Left, x.PrintPosition.Top)).ToList();
            Assert.Equal(new[] { (0d, 0d), (400d, 0d), (0d, 300d) }, positions);
            Assert.Equal(600, printTasks[0].Height);
            Assert.Same(printObjects[3], printTasks[1].PrintObjects.Single());
        }

        [Fact]
        public void AJobMaximumHeightLongerThanThePrinterMaximumLengthStillEndsAtThePrinterMaximumLength()
        {
            var jobItem = new LantavoJobItem();
            jobItem.PrintSetting.NestingMode = LantavoNestMode.NestLikeDocuments;
            jobItem.PrintSetting.MaximumHeight = 5000;
            var printObjects = new[] { CreatePrintObject(400, 300), CreatePrintObject(400, 300), CreatePrintObject(400, 300), CreatePrintObject(400, 800) };

            var printTasks = LantavoEngineJobManagerStatic.CreatePrintTasks(printObjects, jobItem, 1000, new LantavoWorkflowSetting());

            Assert.Equal(2, printTasks.Count);
            Assert.Equal(600, printTasks[0].Height);
        }

        [Fact]
        public void DocumentsThatAreNotNestedGetATaskEach()
        {
            var jobItem = new LantavoJobItem();
            jobItem.PrintSetting.NestingMode = LantavoNestMode.DoNotNest;
            var printObjects = new[] { CreatePrintObject(400, 300), CreatePrintObject(400, 300) };

            var printTasks = LantavoEngineJobManagerStatic.CreatePrintTasks(printObjects, jobItem, 1000, new LantavoWorkflowSetting());

            Assert.Equal(2, printTasks.Count);
            Assert.All(printTasks, x => Assert.Equal(0, x.PrintObjects.Single().PrintPosition.Left));
        }

        [Fact]
        public void StandardSizeScalesThePageIntoTheSizeAndToLandTurnsAPortraitPage()
        {
            var jobFile = new LantavoJobFile { FileDetail = new LantavoFileDetail() };
            jobFile.FileDetail.PageDetails.Add(new LantavoPageDetail { Size = new LantavoMillimeterSize(200, 400) });
            var jobPage = new LantavoJobPage();
            jobFile.JobPages.Add(jobPage);
            var jobArea = new LantavoJobArea { UserRotation = LantavoRotation.ToLand };
            jobArea.ScalingSetting.ScaleBy = LantavoScaleBy.StandardSize;
            jobArea.ScalingSetting.Width = 100;
            jobArea.ScalingSetting.Height = 200;
            var jobPanel = new LantavoJobPanel();
            jobPage.JobAreas.Add(jobArea);
            jobArea.JobPanels.Add(jobPanel);

            jobArea.CalculateEffectiveScalingPlacement(false);

            Assert.Equal(0.5, jobArea.EffectiveScalingPlacement.ScalingFactor, 6);
            Assert.Equal(LantavoRotation.Rotate90, jobArea.EffectiveScalingPlacement.OutputRotation);
            Assert.Equal(100, jobArea.EffectiveAbsoluteRectangle.Size.Width, 6);
            Assert.Equal(200, jobPanel.ScaledAbsoluteOutputRectangle.Size.Width, 6);
            Assert.Equal(100, jobPanel.ScaledAbsoluteOutputRectangle.Size.Height, 6);
        }
        [Fact]
        public void AnAreaWiderThanThePanelWidthIsSplitAndEveryPanelGetsAnObjectPerSetAndCopy()
        {
            var jobItem = new LantavoJobItem { SetCount = 2 };
            var jobFile = new LantavoJobFile { FileDetail = new LantavoFileDetail() };
            jobFile.FileDetail.PageDetails.Add(new LantavoPageDetail { Size = new LantavoMillimeterSize(200, 400) });
            var jobPage = new LantavoJobPage();
            var jobArea = new LantavoJobArea();
            var jobPanel = new LantavoJobPanel { Copies = 2 };
            jobItem.JobFiles.Add(jobFile);
            jobFile.JobPages.Add(jobPage);
            jobPage.JobAreas.Add(jobArea);
            jobArea.JobPanels.Add(jobPanel);
            jobPanel.JobObjects.Add(new LantavoJobObject { Status = LantavoProcessingStatuses.Open });
            jobArea.PanelSetting.PanelWidth = 150;

            jobItem.ConsolidateJobPanels(null);
            jobItem.ConsolidateJobObjects();

            Assert.Equal(new[] { 0d, 100d }, jobArea.JobPanels.Select(x => x.ScaledAbsoluteRectangle.Left));
            Assert.All(jobArea.JobPanels, x => Assert.Equal(100, x.ScaledAbsoluteRectangle.Size.Width, 6));
            Assert.All(jobArea.JobPanels, x => Assert.Equal(
                new[] { (0, 0), (0, 1), (1, 0), (1, 1) },
                x.JobObjects.Select(o => (o.SetNumber, o.CopyNumber)).OrderBy(o => o).ToArray()));
            Assert.All(jobItem.AllJobObjects(), x => Assert.Equal(LantavoProcessingStatuses.Open, x.Status));
        }
    }
}

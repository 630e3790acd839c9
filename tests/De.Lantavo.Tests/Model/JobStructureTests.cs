using System.Linq;
using De.DorraRo.Model;
using Xunit;

namespace De.Lantavo.Tests.Model
{
    /// <summary>
    /// Job files built after a template's file for a detected file.
    /// </summary>
    public class JobStructureTests
    {
        [Fact]
        public void AFileGetsOnePagePerDetectedPageWithTheTemplateSettingsAndNewIds()
        {
            var template = new LantavoJobItem();
            var templateFile = new LantavoJobFile();
            var templatePage = new LantavoJobPage();
            var templateArea = new LantavoJobArea { StampId = 5 };
            template.JobFiles.Add(templateFile);
            templateFile.JobPages.Add(templatePage);
            template.JobPages.Add(templatePage);
            templatePage.JobAreas.Add(templateArea);
            templateArea.JobPanels.Add(new LantavoJobPanel());
            var fileDetail = new LantavoFileDetail { HashCode = "abc" };
            fileDetail.PageDetails.Add(new LantavoPageDetail { PageIndex = 1 });
            fileDetail.PageDetails.Add(new LantavoPageDetail { PageIndex = 0 });

            var jobFile = LantavoJobItemHelperStatic.CreateJobFileStructure(fileDetail, "/in/plan.pdf", templateFile);

            Assert.Equal(new[] { 0, 1 }, jobFile.JobPages.Select(x => x.PageIndex));
            Assert.All(jobFile.JobPages, x => Assert.Equal(5, x.JobAreas.Single().StampId));
            Assert.Same(fileDetail.PageDetails.Last(), jobFile.JobPages.First().PageDetail);
            Assert.NotEqual(templateFile.Id, jobFile.Id);
            Assert.NotEqual(templateArea.Id, jobFile.JobPages.First().JobAreas.Single().Id);
            Assert.Null(jobFile.JobItem);
            Assert.Same(template, templatePage.JobItem);
        }
        [Fact]
        public void AJobIsReadyOnceEveryFileIsPreparedAndAFailedFileCannotBeFinished()
        {
            var jobItem = new LantavoJobItem();
            var prepared = new LantavoJobFile();
            var failed = new LantavoJobFile { PreparationStatus = LantavoPreparationStatuses.NotPrepared };
            jobItem.JobFiles.Add(prepared);
            jobItem.JobFiles.Add(failed);
            var changes = 0;
            jobItem.PropertyChanged += (sender, e) => changes += e.PropertyName == nameof(LantavoJobItem.PreparationStatus) ? 1 : 0;

            Assert.True(prepared.SetPreparationStatusFinished());
            Assert.False(failed.SetPreparationStatusFinished());
            Assert.Equal(LantavoPreparationStatuses.NotPrepared, jobItem.PreparationStatus);

            jobItem.JobFiles.Remove(failed);
            Assert.Equal(LantavoPreparationStatuses.AllReady, jobItem.PreparationStatus);
            Assert.Equal(2, changes);
        }
        [Fact]
        public void ADetectedFileTakesThePlaceOfItsPlaceholderPageInThePrintOrder()
        {
            var jobItem = new LantavoJobItem();
            var before = new LantavoJobPage();
            var placeholder = new LantavoJobPage { PlaceholderSetting = new LantavoJobPagePlaceholderSetting { FileIndex = 1 } };
            var after = new LantavoJobPage();
            var otherFile = new LantavoJobFile();
            jobItem.JobFiles.Add(otherFile);
            otherFile.JobPages.Add(before);
            otherFile.JobPages.Add(after);
            jobItem.JobPages.Add(before);
            jobItem.JobPages.Add(placeholder);
            jobItem.JobPages.Add(after);
            var storedFile = new LantavoJobFile { FileIndex = 1 };
            jobItem.JobFiles.Add(storedFile);
            storedFile.MergeJobPageIntoJobFile(placeholder, null);
            var detected = new LantavoJobFile { FileDetail = new LantavoFileDetail(), OriginalFileName = "/in/plan.pdf" };
            var first = new LantavoJobPage { PageIndex = 0 };
            var second = new LantavoJobPage { PageIndex = 1 };
            detected.JobPages.Add(second);
            detected.JobPages.Add(first);

            storedFile.MergeJobFileIntoJobFile(detected);

            Assert.Equal(new[] { before, first, second, after }, jobItem.JobPages);
            Assert.Equal(new[] { first, second }, storedFile.JobPages);
            Assert.Equal("plan.pdf", storedFile.OriginalFileNameOnly);
            Assert.Null(placeholder.JobItem);
            Assert.Empty(detected.JobPages);
        }
    }
}

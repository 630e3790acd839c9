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
    }
}

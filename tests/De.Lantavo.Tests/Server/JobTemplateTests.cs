using System;
using System.Linq;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Server.Logic;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// Job templates kept by the server's template manager.
    /// </summary>
    [Collection(AccountingDatabaseCollection.Name)]
    public class JobTemplateTests
    {
        [Fact]
        public void TemplateCreatedFromAJobIsReadBackAfterARestart()
        {
            using (var context = new JobServerContext())
            {
                var scanDefault = context.TemplateManager.GetDefaultTemplate(LantavoJobTypes.JobScan);
                Assert.NotNull(scanDefault);
                var jobItem = scanDefault.JobItem.DeepClone();
                jobItem.SetCount = 3;

                var id = context.TemplateManager.CreateTemplate(jobItem, 0, "Three sets", "S-1-5-21-7-500", false);

                var template = context.TemplateManager.GetTemplate(id);
                Assert.Equal("Three sets", template.DisplayName);
                Assert.Equal(3, template.JobItem.SetCount);
                Assert.Contains(context.TemplateManager.CalculateUserTemplateSubsetList(), x => x.Id == id);

                // A restart reads the template from the data directory.
                var restarted = context.NewTemplateManager();
                restarted.Initialize();
                Assert.Equal(3, restarted.GetTemplate(id).JobItem.SetCount);
                restarted.Dispose();
            }
        }

        [Fact]
        public void DefaultTemplateIsFoundByItsIdAfterThePresetsAreReordered()
        {
            using (var context = new JobServerContext())
            {
                var scanDefault = context.TemplateManager.GetDefaultTemplate(LantavoJobTypes.JobScan);

                // A new order of the scan quality presets makes the defaults be built anew.
                foreach (var preset in context.ScanQualityPresetManager.Presets)
                {
                    preset.Order++;
                }

                Assert.NotNull(context.TemplateManager.GetTemplate(scanDefault.Id));
            }
        }

        [Fact]
        public void TwoTemplatesAreCreatedFromOneJob()
        {
            using (var context = new JobServerContext())
            {
                var templateId = context.TemplateManager.CreateTemplate(context.TemplateManager.GetDefaultTemplate(LantavoJobTypes.JobScan).JobItem, 0, "Print", "-1", false);
                var jobItem = JobQueueTests.SubmitPrintJob(context, templateId, "plan.pdf");

                var first = context.TemplateManager.CreateTemplate(jobItem, 0, "First", "-1", false);
                var second = context.TemplateManager.CreateTemplate(jobItem, 0, "Second", "-1", false);

                Assert.Equal("Second", context.TemplateManager.GetTemplate(second).DisplayName);
                Assert.NotEqual(first, second);
            }
        }
    }
}

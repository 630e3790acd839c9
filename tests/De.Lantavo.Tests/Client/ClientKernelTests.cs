using System;
using System.Threading;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.RichClient;
using Ninject;
using Xunit;

namespace De.Lantavo.Tests.Client
{
    /// <summary>
    /// The WPF client's kernel, built as the program's start builds it: the view models its views take from the locator
    /// are joined to the client library's controllers.
    /// </summary>
    /// <remarks>In the collection of the other tests that set the locator's kernel.</remarks>
    [Collection(nameof(Engine.ClientGraphicsEngineProviderTests))]
    public class ClientKernelTests
    {
        [Fact]
        public void TheViewModelsOfTheClientsJobsWorkOnTheKernelsControllers()
        {
            var setting = LantavoClientSetting.CreateFromDefault<LantavoImageProClientSetting>(new LantavoImageProClientSetting().GetExternalInitializationData());
            using (var kernel = new StandardKernel(new LantavoClientNinjectModule(false), new LantavoRichClientNinjectModule(setting)))
            {
                LantavoViewModelLocator.Kernel = kernel;
                try
                {
                    var connection = kernel.Get<ILantavoConnectionController>();
                    var jobItems = kernel.Get<ILantavoJobItemsController>();
                    var jobQueues = kernel.Get<ILantavoJobQueuesController>();

                    // Connect: the connection selector offers the setting's connections and logs on through the connection controller.
                    var server = LantavoViewModelLocator.ServerConnectionViewModelStatic;
                    Assert.Same(connection, server.ConnectionController);
                    Assert.Contains(setting.ActiveConnectionSetting, server.ConnectionSettings);
                    Assert.Same(setting.ActiveConnectionSetting, server.SelectedConnectionSetting);
                    Assert.True(server.LogOnCommand.CanExecute(null));
                    Assert.False(server.LogOffCommand.CanExecute(null));

                    // Print and rename: the tabs' jobs are jobs of the job items controllers (the print tab's jobs are the server's);
                    // the print job comes with the log-on.
                    var print = LantavoViewModelLocator.ClientJobCreatorViewModelStatic;
                    Assert.Same(kernel.Get<LantavoJobItemsController>(), print.JobItemsController);
                    Assert.IsType<LantavoJobItemsController>(print.JobItemsController);
                    Assert.Null(print.CurrentJobItem);
                    Assert.False(print.AddFilesCommand.CanExecute(null));
                    var rename = LantavoViewModelLocator.ClientFilesRenameCreatorViewModelStatic;
                    Assert.Same(jobItems, rename.JobItemsController);
                    Assert.NotEqual(print.JobKey, rename.JobKey);

                    // Templates: the editor follows the controller's templates; a user without the template features sees none.
                    var templates = LantavoViewModelLocator.TemplateAdministrationViewModelStatic;
                    jobItems.JobTemplateSubsets.Add(new LantavoJobTemplateSubset { Id = Guid.NewGuid(), DisplayName = "Poster", UserSid = "-1" });
                    Assert.Empty(templates.SelectableItems);
                    Assert.False(templates.EraseSelectedItemsCommand.CanExecute(null));

                    // Presets: the controllers whose presets the main ribbon imports and exports (its font presets read WPF's
                    // system fonts, which Mono lacks, so the ribbon's view model itself is not built here).
                    Assert.NotNull(kernel.Get<ILantavoPageSizeController>());
                    Assert.NotNull(kernel.Get<ILantavoListEntryController<LantavoPsPreset>>());
                    Assert.Same(kernel.Get<ILantavoStampPresetProvider>(), kernel.Get<ILantavoListEntryController<LantavoStampPreset>>());

                    // Job monitor and history: they show the queues of the job queues controller, read again on the server's
                    // change notice (logged off, the queue reads empty).
                    var monitor = LantavoViewModelLocator.ClientJobMonitorViewModelStatic;
                    Assert.Same(jobQueues.PendingJobs, monitor.Jobs);
                    Assert.Same(jobQueues.FinishedJobs, LantavoViewModelLocator.ClientJobHistoryViewModelStatic.Jobs);
                    jobQueues.PendingJobs.Add(new LantavoJobItemSubset { Id = 7 });
                    kernel.Get<ILantavoChangesManager>().ServiceInformChanges(LantavoChanges.PendingJobs);
                    Assert.True(SpinWait.SpinUntil(() => monitor.Jobs.Count == 0, TimeSpan.FromSeconds(10)));
                }
                finally
                {
                    LantavoViewModelLocator.Kernel = null;
                }
            }
        }
    }
}

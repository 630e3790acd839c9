using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Printer;
using Xunit;

namespace De.Lantavo.Tests.Client
{
    /// <summary>
    /// The client library's list controllers, built as the client's module joins them, list what the running server keeps
    /// and follow the server's change callbacks.
    /// </summary>
    [Collection(RunningServerCollection.Name)]
    public class ListControllerTests : IClassFixture<ClientServerFixture>
    {
        private readonly ClientServerFixture _fixture;

        public ListControllerTests(ClientServerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void PresetsAndPageSizesOfTheServerAreListedAtTheLogOn()
        {
            using (var client = _fixture.CreateClient())
            {
                var pageSizes = new LantavoPageSizeController(client.Context, client.Changes, client.Connection, client.Providers);
                var psPresets = new LantavoPsPresetController(client.Context, client.Changes, client.Connection, client.Providers);
                Assert.Empty(psPresets.AllListEntries);

                client.Connection.LogOn();

                Assert.True(WaitUntil(() => psPresets.AllListEntries.Any() && pageSizes.PageSizeHelperController.AllListEntries.Any()
                                            && pageSizes.PageSizeGroupHelperController.AllListEntries.Any()));
                Assert.Same(pageSizes.PageSizeHelperController, client.Providers.PageSizeProvider.PageSizeHelperProvider);
                Assert.Same(psPresets, client.Providers.PsPresetProvider);
            }
        }

        [Fact]
        public void PrinterAddedThroughTheServiceIsListedByTheTargetControllerOfAnotherClient()
        {
            using (var first = _fixture.CreateClient())
            using (var second = _fixture.CreateClient())
            {
                first.Connection.LogOn();
                var printer = new LantavoInstalledPrinter { DisplayName = "Plotter", Template = new LantavoPrinterInfoTemplate { Id = 1, MediaGroupId = 7 } };
                printer.Id = first.Context.ExecuteNoCatch(service => service.ServiceAddInstalledPrinter(printer));
                Assert.True(printer.Id > 0);

                second.Connection.LogOn();
                var secondTargets = new LantavoTargetController(second.Context, second.Changes, second.Connection, second.Providers);

                Assert.True(WaitUntil(() => secondTargets.InstalledPrinters.Any(x => x.Id == printer.Id)));
                Assert.Equal("Plotter", secondTargets.InstalledPrinters.Single(x => x.Id == printer.Id).DisplayName);
                secondTargets.DeleteTarget(printer);
            }
        }

        [Fact]
        public void PresetAddedByOneClientReachesTheOtherThroughTheChangeCallback()
        {
            using (var first = _fixture.CreateClient())
            using (var second = _fixture.CreateClient())
            {
                first.Connection.LogOn();
                second.Connection.LogOn();
                var firstPresets = new LantavoPsPresetController(first.Context, first.Changes, first.Connection, first.Providers);
                var secondPresets = new LantavoPsPresetController(second.Context, second.Changes, second.Connection, second.Providers);
                Assert.True(WaitUntil(() => firstPresets.IsInitialized && secondPresets.IsInitialized));
                var changes = LantavoChanges.None;
                second.Changes.ChangesReceived += (sender, e) => changes |= e.Changes;

                firstPresets.AddOrUpdateListEntry(new LantavoPsPreset { DisplayName = "Posters", IsActive = true });

                Assert.True(WaitUntil(() => secondPresets.ActiveListEntries.Any(x => x.DisplayName == "Posters")));
                Assert.True(changes.HasFlag(LantavoChanges.LantavoPsPresetChanged));
            }
        }

        /// <summary>
        /// Waits up to one minute for the condition: the controllers load and follow changes in tasks of their own.
        /// </summary>
        private static bool WaitUntil(Func<bool> condition)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition() && stopwatch.Elapsed < TimeSpan.FromMinutes(1))
            {
                Thread.Sleep(100);
            }
            return condition();
        }
    }
}

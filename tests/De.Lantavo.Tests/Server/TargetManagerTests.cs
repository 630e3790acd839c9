using System;
using System.IO;
using System.Linq;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Printer;
using De.Lantavo.Server;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// Printers are installed from the printer models of the static printer folder, kept as files in the printer
    /// folder and given to the clients as copies.
    /// </summary>
    [Collection(DeviceServerCollection.Name)]
    public class TargetManagerTests
    {
        [Fact]
        public void PrinterIsAddedUpdatedListedAndDeleted()
        {
            using (var context = new DeviceServerContext())
            {
                var targets = context.TargetManager;
                var model = targets.AvailablePrinterInfos.Single();
                var printer = model.ToInstalledPrinter();
                printer.DisplayName = "Plotter";

                var id = targets.AddTarget(printer);

                Assert.Equal(DeviceServerContext.MediumId, printer.DefaultColorMediaId);
                Assert.Single(Directory.GetFiles(context.ServerSetting.PrinterDirectory));
                var copy = targets.ClonedInstalledPrinters.Single();
                Assert.NotSame(printer, copy);
                copy.DisplayName = "Plotter 2";
                targets.UpdateTarget(copy);
                Assert.Equal("Plotter 2", targets.GetTarget(id).DisplayName);
                Assert.Equal("Plotter 2", targets.InstalledPrinters.Single().DisplayName);
                Assert.Contains(context.SessionCalls, x => x.MethodName == "AddChangeInfoToAllClients" && (LantavoChanges)x.InArgs[0] == LantavoChanges.Printer);

                targets.DeleteTarget(id);

                Assert.Empty(targets.InstalledPrinters);
                Assert.Null(targets.GetTarget(id));
                Assert.Empty(Directory.GetFiles(context.ServerSetting.PrinterDirectory));
            }
        }

        [Fact]
        public void HostPrinterCountersAreResetToThePrinterValuesWithATrace()
        {
            using (var context = new DeviceServerContext())
            {
                var targets = context.TargetManager;
                var printer = targets.AvailablePrinterInfos.Single().ToInstalledPrinter();
                printer.IsHostPrinter = true;
                printer.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Counter.TotalCounter = 42;
                targets.AddTarget(printer);
                Assert.Same(printer, targets.HostPrinter);

                targets.ResetHostPrinterCounter(LantavoHostPrinterCounterReset.SetToZero);

                Assert.Single(Directory.GetFiles(context.ServerSetting.PrinterDirectory, "*.ctr"), x => Path.GetFileName(x) != "hostprinter.ctr");
                var counter = LantavoXmlManager.DeserializeFrom<LantavoOpenApiCounters>(Path.Combine(context.ServerSetting.PrinterDirectory, "hostprinter.ctr"));
                Assert.Equal(42, counter.TotalCounter);
            }
        }

        [Fact]
        public void PrinterOfAModelWithoutPrinterSpecificStateIsInstalledAsHostPrinter()
        {
            using (var context = new DeviceServerContext())
            {
                var model = context.TargetManager.AvailablePrinterInfos.Single();
                model.PrinterStateInfo.PrinterSpecific = null;
                var printer = model.ToInstalledPrinter();
                printer.IsHostPrinter = true;

                context.TargetManager.AddTarget(printer);

                Assert.Same(printer, context.TargetManager.HostPrinter);
            }
        }

        [Fact]
        public void PrintServiceLoggingOnHostsTheHostPrinterAndLoggingOffLeavesItUnavailable()
        {
            using (var context = new DeviceServerContext())
            {
                var targets = context.TargetManager;
                var printer = targets.AvailablePrinterInfos.Single().ToInstalledPrinter();
                printer.IsHostPrinter = true;
                var id = targets.AddTarget(printer);
                Assert.False(targets.GetTarget(id).IsAvailable);
                Func<string, EventHandler<LantavoClientLogOnOffEventArgs>> handler = name =>
                    (EventHandler<LantavoClientLogOnOffEventArgs>)context.SessionCalls.Single(x => x.MethodName == name).InArgs[0];
                var printServiceId = Guid.NewGuid();

                handler("add_ClientLogOn")(context.SessionManager, new LantavoClientLogOnOffEventArgs(printServiceId, LantavoClientTypes.PrinterHosting));

                Assert.Equal(printServiceId, targets.HostPrinter.PrintServiceId);
                Assert.True(targets.GetTarget(id).IsAvailable);
                Assert.Contains(context.CallbackCalls, x => x.MethodName == "Execute" && (Guid)x.InArgs[0] == printServiceId);

                handler("add_ClientLogOff")(context.SessionManager, new LantavoClientLogOnOffEventArgs(printServiceId, LantavoClientTypes.PrinterHosting));

                Assert.False(targets.GetTarget(id).IsAvailable);
            }
        }
    }
}

namespace De.Lantavo.Tests.Model
{
    using System.Collections.Generic;
    using De.DorraRo.Model;
    using De.Lantavo.Printer;
    using Xunit;

    /// <summary>
    /// Rules of the printer and media model: identifier keys, state changes and merging.
    /// </summary>
    public class PrinterModelTests
    {
        [Fact]
        public void MediaIdentifiersWithEqualValuesAreOneKey()
        {
            var a = new LantavoMediaIdentifier { MediaGroupId = 3, MediaId = 17, MediaVersionId = 2, ColorantType = LantavoColorantTypes.Color };
            var b = new LantavoMediaIdentifier { MediaGroupId = 3, MediaId = 17, MediaVersionId = 2, ColorantType = LantavoColorantTypes.Color };
            var set = new HashSet<LantavoMediaIdentifier> { a };

            Assert.Contains(b, set);
            b.MediaVersionId = 5;
            Assert.DoesNotContain(b, set);
            Assert.True(a.IsSameMedia(b));
            Assert.False(a.ValueEquals(b));
            Assert.True(a.ValueEquals(b, false));
        }

        [Fact]
        public void StateChangesAreReportedAndMergeKeepsSubscribedObjects()
        {
            var printer = new LantavoInstalledPrinter();
            var bidi = printer.PrinterStateInfo.BidiState;
            var raised = new List<string>();
            bidi.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            var incoming = new LantavoPrinterStateInfo();
            incoming.State.Errors = LantavoPrinterErrors.SERVICECALL;
            incoming.BidiState.State = LantavoBidiState.Online;

            var changes = printer.PrinterStateInfo.ChangesBetweenPrinterStates(incoming);
            printer.PrinterStateInfo.Merge(incoming, LantavoUpdateMode.ReplaceIfChanged);

            Assert.Equal(LantavoTargetChangeTypes.PrinterErrorChanged | LantavoTargetChangeTypes.BidiStateChanged, changes);
            Assert.Same(bidi, printer.PrinterStateInfo.BidiState);
            Assert.Equal(new[] { "State" }, raised);
            Assert.Equal(LantavoTargetChangeTypes.None, printer.PrinterStateInfo.ChangesBetweenPrinterStates(incoming));

            printer.PrinterStateInfo.ResetContent(LantavoUpdateMode.ReplaceIfChanged);
            Assert.Equal(LantavoPrinterErrors.None, printer.PrinterStateInfo.State.Errors);
        }

        [Fact]
        public void DeepCloneOfAPrinterSharesNoState()
        {
            var printer = new LantavoInstalledPrinter { Id = 4, DisplayName = "P" };
            printer.PrinterStateInfo.State.Errors = LantavoPrinterErrors.SERVICECALL;

            var clone = printer.DeepClone();
            clone.PrinterStateInfo.State.Errors = LantavoPrinterErrors.None;

            Assert.Equal(4, clone.Id);
            Assert.Equal(LantavoPrinterErrors.SERVICECALL, printer.PrinterStateInfo.State.Errors);
        }
    }
}

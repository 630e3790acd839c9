namespace De.Lantavo.Tests.Foundation
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using De.DorraRo;
    using De.DorraRo.FileSystem;
    using De.DorraRo.Localization;
    using De.DorraRo.Model;
    using Xunit;

    /// <summary>
    /// The rules of the shared helpers: ordered sub-processes, observable dictionary, line reading,
    /// firmware availability and localized texts.
    /// </summary>
    public class HelperRulesTests
    {
        [Fact]
        public void SubProcessesRunInTheOrderOfTheirNumbersAndTheFinalOneCompletes()
        {
            var ran = new ConcurrentQueue<int>();
            using (var completed = new ManualResetEventSlim())
            {
                var process = new TestProcess(p => { completed.Set(); return Task.FromResult(0); });
                Assert.True(process.Add(false, 2, () => ran.Enqueue(2)));
                Assert.True(process.Add(true, 3, () => ran.Enqueue(3)));
                Assert.False(process.Add(false, 2, () => ran.Enqueue(-2)));
                Assert.True(process.TrySetProcessPaused(false));
                Thread.Sleep(100);
                Assert.Empty(ran);

                Assert.True(process.Add(false, 1, () => ran.Enqueue(1)));
                Assert.True(completed.Wait(TimeSpan.FromSeconds(60)));
                Assert.Equal(new[] { 1, 2, 3 }, ran.ToArray());
                Assert.True(process.IsProcessCompleted);
                Assert.False(process.Add(false, 4, () => ran.Enqueue(4)));
            }
        }

        [Fact]
        public void AThrowingSubProcessEndsTheProcessWithItsException()
        {
            using (var completed = new ManualResetEventSlim())
            {
                var process = new TestProcess(p => { completed.Set(); return Task.FromResult(0); });
                process.Add(false, 1, () => throw new InvalidOperationException("step failed"));
                process.Add(true, 2, () => { });
                process.TrySetProcessPaused(false);
                Assert.True(completed.Wait(TimeSpan.FromSeconds(60)));
                Assert.IsType<InvalidOperationException>(process.ProcessException);
                Assert.Equal(1, process.ProcessExceptionOrderNumber);
            }
        }

        [Fact]
        public void TheObservableDictionaryReportsAddedAndRemovedEntries()
        {
            var dictionary = new ObservableConcurrentDictionary<Guid, string>();
            var changes = new List<NotifyCollectionChangedAction>();
            var properties = new List<string>();
            dictionary.CollectionChanged += (sender, e) => changes.Add(e.Action);
            dictionary.PropertyChanged += (sender, e) => properties.Add(e.PropertyName);
            var key = Guid.NewGuid();

            dictionary.Add(key, "preview");
            Assert.Throws<ArgumentException>(() => dictionary.Add(key, "again"));
            Assert.True(dictionary.Remove(key));
            Assert.False(dictionary.Remove(key));

            Assert.Equal(new[] { NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Remove }, changes.ToArray());
            Assert.Contains("Count", properties);
            Assert.Empty(dictionary.Keys);
        }

        [Fact]
        public void LinesAreReadAcrossPartsUpToTheEndOfTheStream()
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "<?xml version=\"1.0\"?>\r\n<PrintJob>\n</PrintJob>\nDATA", new UTF8Encoding(false));
                using (var stream = new LantavoFileStreamWrapper(File.OpenRead(path)))
                {
                    var buffer = new LantavoBuffer("utf-8");
                    LantavoNewToolsPortable.ReadNextPart(stream, buffer, 8);
                    Assert.Equal("<?xml ve", buffer.BufferAsEncodedString);

                    var lines = new List<string>();
                    while (buffer.DataAvailable)
                    {
                        lines.Add(LantavoNewToolsPortable.ReadEncodedLine(stream, buffer, 8));
                    }

                    Assert.Equal(new[] { "<?xml version=\"1.0\"?>", "<PrintJob>", "</PrintJob>", "DATA" }, lines);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void AFunctionIsAvailableFromItsMinimumFirmwareVersionOn()
        {
            var property = new LantavoAvailableProperty { MinimumFirmwareVersion = "1.9" };
            LantavoNewTools.UpdateAvailableProperty(property, "V1.10");
            Assert.True(property.Available);
            LantavoNewTools.UpdateAvailableProperty(property, "1.8.99");
            Assert.False(property.Available);
            LantavoNewTools.UpdateAvailableProperty(property, null);
            Assert.False(property.Available);
        }

        [Fact]
        public void LocalizedTextsComeFromTheResourcesOrShowTheirKey()
        {
            var culture = CultureInfo.GetCultureInfo("en-US");
            Assert.Equal("Toner Cyan is empty.", culture.GetLocalizedStringForFormatKey("NotificationTypes_TonerEmpty_Text", "Cyan"));
            Assert.Equal("No_Such_Key", culture.GetLocalizedStringForKey("No_Such_Key"));
            Assert.Equal("A, C", culture.GetLocalizedStringForFlagsEnum(TestFlags.A | TestFlags.C));
            Assert.Null(LantavoLocalization.GetAvailableCulture("xx-not-a-culture", false));
        }

        [Flags]
        private enum TestFlags
        {
            None = 0,
            A = 1,
            B = 2,
            C = 4,
            AC = A | C,
        }

        private sealed class TestProcess : LantavoProcessSynchronizer<Guid>
        {
            public TestProcess(Func<LantavoProcessSynchronizer<Guid>, Task> completingTask)
                : base(true, null, null, null, completingTask)
            {
            }

            public bool Add(bool isFinal, int orderNumber, Action action)
            {
                return AddSubProcess(isFinal, orderNumber, action);
            }
        }
    }
}

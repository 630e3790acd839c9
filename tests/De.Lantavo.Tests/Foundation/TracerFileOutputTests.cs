namespace De.Lantavo.Tests.Foundation
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using De.DorraRo;
    using Xunit;

    /// <summary>
    /// The tracer writes what it gets to the file output device, filtered by the trace levels.
    /// </summary>
    public class TracerFileOutputTests : IDisposable
    {
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "LantavoTracerTests", Guid.NewGuid().ToString("N"));

        public TracerFileOutputTests()
        {
            Directory.CreateDirectory(_directory);
        }

        public void Dispose()
        {
            LantavoTracer.Quit();
            Directory.Delete(_directory, true);
        }

        [Fact]
        public void TracesOfTheConfiguredLevelsReachTheFile()
        {
            var fileName = Path.Combine(_directory, "Trace.log");
            var core = new FileTracerCore(fileName, LantavoTraceLevels.Error | LantavoTraceLevels.Info);

            LantavoTracer.Init(core);
            LantavoTracer.TraceInfo("info {0}", 42);
            LantavoTracer.TraceDebug("debug line");
            LantavoTracer.TraceException(new InvalidOperationException("broken"), "while {0}", "testing");
            LantavoTracer.Quit();

            var text = File.ReadAllText(fileName);
            Assert.Contains("info 42", text);
            Assert.Contains("while testing", text);
            Assert.Contains("System.InvalidOperationException: broken", text);
            Assert.DoesNotContain("debug line", text);
            Assert.Contains(nameof(TracesOfTheConfiguredLevelsReachTheFile), text);
        }

        [Fact]
        public void AnExistingTraceFileIsKeptAsHistoryFile()
        {
            var fileName = Path.Combine(_directory, "Trace.log");
            File.WriteAllText(fileName, "old run");

            LantavoTracer.Init(new FileTracerCore(fileName, LantavoTraceLevels.Info));
            LantavoTracer.TraceInfo("new run");
            LantavoTracer.Quit();

            var history = Directory.GetFiles(_directory, "Trace_????-??-??-??-??-??.log");
            Assert.Single(history);
            Assert.Equal("old run", File.ReadAllText(history[0]));
            Assert.Contains("new run", File.ReadAllText(fileName));
        }

        [Fact]
        public void TheRichClientStartedAsItsProgramStartsTracesIntoItsDataFolder()
        {
            // The tracer as the client's start starts it, with the client's App.config (the domain stays loaded, as the
            // server's in the running server's tests).
            var fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DORRELOR ImagePro", "LantavoClient.log");
            var clientDomain = AppDomain.CreateDomain("LantavoClient", null, new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "De.Lantavo.Client.RichClient.exe.config")
            });
            ((ClientStart)clientDomain.CreateInstanceAndUnwrap(typeof(ClientStart).Assembly.FullName, typeof(ClientStart).FullName)).TraceOnce(_directory);

            Assert.Contains(_directory, File.ReadAllText(fileName));
        }

        [Fact]
        public void TheConfiguredTcpAndUdpDevicesAreCreated()
        {
            var configurationFile = Path.Combine(_directory, "network.config");
            File.WriteAllText(configurationFile,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                "<add key=\"TraceDevice_Tcp\" value=\"Host=localhost;Port=9\" />" +
                "<add key=\"TraceDevice_Udp\" value=\"Host=localhost;Port=9\" />" +
                "</appSettings></configuration>");
            var domain = AppDomain.CreateDomain("LantavoNetworkTrace", null, new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = configurationFile
            });
            try
            {
                var names = ((ClientStart)domain.CreateInstanceAndUnwrap(typeof(ClientStart).Assembly.FullName, typeof(ClientStart).FullName)).DeviceNames();
                Assert.Equal(new[] { "Tcp", "Udp" }, names.OrderBy(n => n));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Starts and quits the tracer in the client's application domain, as the client's start and exit do, or lists the
        /// devices that a tracer core creates from its domain's configuration.
        /// </summary>
        public sealed class ClientStart : MarshalByRefObject
        {
            public void TraceOnce(string text)
            {
                LantavoTracer.Init(new LantavoTracerCore(null));
                LantavoTracer.TraceInfo(text);
                LantavoTracer.Quit();
            }

            public string[] DeviceNames()
            {
                return new LantavoTracerCore(null).OutputDevices.Select(d => d.Name).ToArray();
            }
        }

        /// <summary>
        /// A tracer core with one file output device (the configuration file of a test run has no trace devices).
        /// </summary>
        private sealed class FileTracerCore : ILantavoTracerCore
        {
            private readonly LantavoTracerCore _core = new LantavoTracerCore(null);
            private readonly List<ILantavoTracerOutputDevice> _devices = new List<ILantavoTracerOutputDevice>();

            public FileTracerCore(string fileName, LantavoTraceLevels levels)
            {
                var device = new LantavoTracerFileOutputDevice();
                device.SetParameter("FileName", fileName);
                _devices.Add(device);
                _core.TracerSetting.TraceLevels = levels;
            }

            public LantavoTracerSetting TracerSetting => _core.TracerSetting;

            public IReadOnlyList<ILantavoTracerOutputDevice> OutputDevices => _devices;

            public void ShutdownApplication() => _core.ShutdownApplication();

            public string DetermineSourceFromStackFrame(int skipFrames) => _core.DetermineSourceFromStackFrame(skipFrames + 1);

            public string DetermineSourceFromMethodBase(MethodBase methodBase, bool withFullName) => _core.DetermineSourceFromMethodBase(methodBase, withFullName);

            public Tuple<int, string> DetermineCurrentThreadInfo() => _core.DetermineCurrentThreadInfo();

            public string GetStackTrace() => _core.GetStackTrace();
        }
    }
}

using System;
using System.IO;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Server;

namespace De.Lantavo.Tests.Client
{
    /// <summary>
    /// Runs the server the way its program starts it (host manager for the online server type) in its own application
    /// domain, with its settings file naming a temporary data folder; the client library connects to it over net.tcp.
    /// </summary>
    public sealed class ClientServerFixture : IDisposable
    {
        private readonly string _dataDirectory;
        private readonly AppDomain _serverDomain;
        private readonly ServerRunner _server;

        public ClientServerFixture()
        {
            RunningServerCollection.WaitForFreePort();
            _dataDirectory = Path.Combine(Path.GetTempPath(), "lantavo-client-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dataDirectory);
            var configurationFile = Path.Combine(_dataDirectory, "server.config");
            File.WriteAllText(configurationFile,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                "<add key=\"ServerDataDirectory\" value=\"" + Path.Combine(_dataDirectory, "Data") + "\" />" +
                "<add key=\"UseTransportSecurity\" value=\"False\" />" +
                "<add key=\"TraceDevice_File\" value=\"FILENAME=" + Path.Combine(_dataDirectory, "Data", "LantavoServer.log") + "\" />" +
                "</appSettings></configuration>");
            _serverDomain = AppDomain.CreateDomain("LantavoServer", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configurationFile });
            _server = (ServerRunner)_serverDomain.CreateInstanceAndUnwrap(typeof(ServerRunner).Assembly.FullName, typeof(ServerRunner).FullName);
            _server.Start();
        }

        /// <summary>
        /// The test folder: the server's settings file, and its data folder "Data".
        /// </summary>
        public string DataDirectory
        {
            get { return _dataDirectory; }
        }

        /// <summary>
        /// A client of the library: communication context, changes manager, client setting with a net.tcp connection to
        /// the local server, connection controller.
        /// </summary>
        public ClientLibrary CreateClient()
        {
            return new ClientLibrary(_dataDirectory);
        }

        public void Dispose()
        {
            // The server's domain stays loaded: unloading a domain whose threads (host, engine pipes) are still
            // ending can bring down the test process under Mono.
            _server.Shutdown();
            try
            {
                Directory.Delete(_dataDirectory, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Runs the server in its application domain, with the tracer its program starts.
        /// </summary>
        public sealed class ServerRunner : MarshalByRefObject
        {
            private LantavoServiceHostManager _hostManager;

            public void Start()
            {
                LantavoTracer.Init(new LantavoTracerCore(null));
                _hostManager = new LantavoServiceHostManager(LantavoServerType.Online);
                _hostManager.Create();
            }

            public void Shutdown()
            {
                _hostManager.Shutdown();
                _hostManager.Dispose();
                LantavoTracer.Quit();
            }
        }

        /// <summary>
        /// The client setting of the tests: a rich client whose default connection is net.tcp to the local server.
        /// </summary>
        public sealed class TestClientSetting : LantavoClientSetting
        {
            public override LantavoClientSettingStaticData GetExternalInitializationData()
            {
                return new LantavoClientSettingStaticData(LantavoClientTypes.RichClient, Environment.SpecialFolder.LocalApplicationData, "LantavoClientTests", "client.dat", false,
                                                          "ClientTestSettingFile", setting =>
                                                          {
                                                              setting.ClientConnectionType = LantavoClientConnectionType.NetTcp;
                                                              setting.ServerHost = "localhost";
                                                              setting.ServerPort = 9888;
                                                          });
            }
        }

        /// <summary>
        /// The controllers of one client.
        /// </summary>
        public sealed class ClientLibrary : IDisposable
        {
            public ClientLibrary(string dataDirectory)
            {
                Providers = new LantavoProviders();
                Setting = LantavoClientSetting.CreateFromDefault<TestClientSetting>(new TestClientSetting().GetExternalInitializationData());
                Context = new LantavoCommunicationContext(Providers, null);
                Changes = new LantavoChangesManager(Context);
                SettingController = new LantavoClientSettingController<TestClientSetting>(Setting, null);
                Connection = new LantavoConnectionController<TestClientSetting>(Context, SettingController, null, Changes);
            }

            public LantavoProviders Providers { get; }

            public TestClientSetting Setting { get; }

            public LantavoCommunicationContext Context { get; }

            public LantavoChangesManager Changes { get; }

            public LantavoClientSettingController<TestClientSetting> SettingController { get; }

            public LantavoConnectionController<TestClientSetting> Connection { get; }

            /// <summary>
            /// Lets the channel go without a log-off (the server drops the session once the channel is gone).
            /// </summary>
            public void Dispose()
            {
                Connection.Dispose();
                Context.Dispose();
            }
        }
    }
}

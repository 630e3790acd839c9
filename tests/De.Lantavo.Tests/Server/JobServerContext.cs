using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Persistence;
using De.Lantavo.Server;
using De.Lantavo.Server.Logic;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// The job flow of an online server on SQLite in a temporary data directory: the server's job manager, template
    /// manager and cluster targeting; the managers of other parts (settings, sessions, callbacks, printers, media, user
    /// accounting) answer as the running server's do, and the client callback records what the server calls back.
    /// </summary>
    public sealed class JobServerContext : IDisposable
    {
        public JobServerContext()
            : this(null, null)
        {
        }

        /// <summary>
        /// The job flow on the given printer and media managers (those of a <see cref="DeviceServerContext"/>).
        /// </summary>
        public JobServerContext(ILantavoTargetManager targetManager, ILantavoMediaManager mediaManager)
        {
            this.DataDirectory = Path.Combine(Path.GetTempPath(), "lantavo-jobs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.DataDirectory);
            this.ServerSetting = new LantavoServerSetting
            {
                DatabaseDirectory = this.DataDirectory,
                FilePoolDirectory = Path.Combine(this.DataDirectory, "FilePool"),
                JobDataDirectory = this.DataDirectory,
                JobTicketDebugDirectory = Path.Combine(this.DataDirectory, "NoDebug"),
                ResourceDirectory = Path.Combine(this.DataDirectory, "Resource"),
                JobDatabaseName = "Jobs",
                AccountingDatabaseName = "Accounting"
            };
            Directory.CreateDirectory(this.ServerSetting.FilePoolDirectory);
            Directory.CreateDirectory(this.ServerSetting.ResourceDirectory);
            this.Session = new LantavoSessionInfo(Guid.NewGuid(), LantavoClientTypes.WindowsDesktopApp, null);

            this.SettingManager = Answer<ILantavoSettingManager>(call =>
            {
                switch (call.MethodName)
                {
                    case "get_ServerSetting": return this.ServerSetting;
                    case "get_ServerType": return LantavoServerType.Online;
                    case "get_ServerDataDirectory": return this.DataDirectory;
                    case "get_NetworkSetting": return new LantavoNetworkSetting { HostName = "controller" };
                    case "get_ScanCounter": return new LantavoScanCounter();
                    case "get_CurrentCulture": return System.Globalization.CultureInfo.GetCultureInfo("en-US");
                    default: return null;
                }
            });
            this.SessionManager = Answer<ILantavoSessionManager>(call =>
            {
                switch (call.MethodName)
                {
                    case "GetCurrentSessionInfo": return this.Session;
                    case "GetSessionInfos": return new List<LantavoSessionInfo> { this.Session };
                    default: return null;
                }
            });
            var callback = Answer<ILantavoServiceCallback>(call =>
            {
                this.Callbacks.Enqueue(call);
                return this.CallbackAnswer?.Invoke(call);
            });
            this.CallbackManager = Answer<ILantavoCallbackManager>(call =>
            {
                // Both forms: an action, and a function whose answer is returned (print services accept print sets so).
                return call.MethodName == "Execute" && call.InArgs[1] is Delegate method ? method.DynamicInvoke(callback) : null;
            });
            this.TargetManager = targetManager ?? Answer<ILantavoTargetManager>(call =>
            {
                switch (call.MethodName)
                {
                    case "get_InstalledPrinters": return new List<De.Lantavo.Printer.LantavoInstalledPrinter>();
                    default: return null;
                }
            });
            this.MediaManager = mediaManager ?? Answer<ILantavoMediaManager>(call => call.MethodName == "GetMediaInfoSubsetsByTargetId" ? new List<LantavoMediaInfoSubset>() : null);
            this.UserAccountingManager = Answer<ILantavoUserAccountingManager>(call => null);
            this.ImagePresetManager = Initialized(new LantavoImagePresetManager(this.SessionManager, this.SettingManager));
            this.StampPresetManager = Initialized(new LantavoStampPresetManager(this.SessionManager, this.SettingManager, this.ImagePresetManager));
            this.PrintQualityPresetManager = Initialized(new LantavoPrintQualityPresetManager(this.SessionManager, this.SettingManager));
            this.ScanQualityPresetManager = Initialized(new LantavoScanQualityPresetManager(this.SessionManager, this.SettingManager));
            this.FileFormatOutputPresetManager = Initialized(new LantavoFileFormatOutputPresetManager(this.SessionManager, this.SettingManager));
            this.HpglPresetManager = Initialized(new LantavoHpglPresetManager(this.SessionManager, this.SettingManager));
            this.PsPresetManager = Initialized(new LantavoPsPresetManager(this.SessionManager, this.SettingManager));
            this.FoldingPresetManager = Initialized(new LantavoFoldingPresetManager(this.SessionManager, this.SettingManager));
            this.TechnicalLabelPresetManager = Initialized(new LantavoTechnicalLabelPresetManager(this.SessionManager, this.SettingManager));

            this.TemplateManager = this.NewTemplateManager();
            this.JobManager = new LantavoJobManager(this.SessionManager, this.SettingManager, this.StampPresetManager, this.TemplateManager, this.CallbackManager,
                this.UserAccountingManager, this.MediaManager, this.TargetManager, new LantavoDefaultClusterJobTargeting(), new LantavoProviders());
            this.JobManager.Initialize();
            Assert.True(this.JobManager.Initialized);
            Assert.True(SpinWait.SpinUntil(() => this.JobManager.IsPendingQueueInitialized && this.JobManager.IsStoredQueueInitialized && this.JobManager.IsHistoryQueueInitialized, TimeSpan.FromSeconds(60)));

            // As at the server's start: the templates are kept in the job database, which the job manager opens.
            this.TemplateManager.Initialize();
        }

        public string DataDirectory { get; }

        public LantavoServerSetting ServerSetting { get; }

        public LantavoSessionInfo Session { get; }

        public ILantavoSettingManager SettingManager { get; }

        public ILantavoSessionManager SessionManager { get; }

        public ILantavoCallbackManager CallbackManager { get; }

        public ILantavoTargetManager TargetManager { get; }

        public ILantavoMediaManager MediaManager { get; }

        public ILantavoUserAccountingManager UserAccountingManager { get; }

        public LantavoImagePresetManager ImagePresetManager { get; }

        public LantavoStampPresetManager StampPresetManager { get; }

        public LantavoPrintQualityPresetManager PrintQualityPresetManager { get; }

        public LantavoScanQualityPresetManager ScanQualityPresetManager { get; }

        public LantavoFileFormatOutputPresetManager FileFormatOutputPresetManager { get; }

        public LantavoHpglPresetManager HpglPresetManager { get; }

        public LantavoPsPresetManager PsPresetManager { get; }

        public LantavoFoldingPresetManager FoldingPresetManager { get; }

        public LantavoTechnicalLabelPresetManager TechnicalLabelPresetManager { get; }

        /// <summary>
        /// A template manager of this server (without printers, as on a server whose printers are not yet known).
        /// </summary>
        public LantavoTemplateManager NewTemplateManager()
        {
            return new LantavoTemplateManager(this.SessionManager, this.SettingManager, null, null, null, null, this.PrintQualityPresetManager, this.ScanQualityPresetManager,
                this.FileFormatOutputPresetManager, this.HpglPresetManager, this.PsPresetManager, this.StampPresetManager, this.FoldingPresetManager, this.TechnicalLabelPresetManager);
        }

        private static T Initialized<T>(T presetManager) where T : class
        {
            typeof(T).GetMethod("Initialize", Type.EmptyTypes).Invoke(presetManager, null);
            return presetManager;
        }

        public LantavoTemplateManager TemplateManager { get; }

        public LantavoJobManager JobManager { get; }

        /// <summary> The client's answers to the server's calls (null: none). </summary>
        public Func<IMethodCallMessage, object> CallbackAnswer { get; set; }

        /// <summary> The calls of the client callback, in their order. </summary>
        public ConcurrentQueue<IMethodCallMessage> Callbacks { get; } = new ConcurrentQueue<IMethodCallMessage>();

        /// <summary>
        /// Waits for the first callback of the given name whose arguments fit and returns its arguments.
        /// </summary>
        public object[] WaitForCallback(string methodName, Func<object[], bool> predicate)
        {
            IMethodCallMessage call = null;
            Assert.True(SpinWait.SpinUntil(() => (call = this.Callbacks.FirstOrDefault(x => x.MethodName == methodName && predicate(x.InArgs))) != null, TimeSpan.FromSeconds(60)), methodName);
            return call.InArgs;
        }

        /// <summary>
        /// Waits for the job storage's background database writes queued so far.
        /// </summary>
        public void WaitForJobStorageWrites()
        {
            var databaseWrites = (LantavoTaskExecutionHelper)typeof(LantavoJobStorage).GetField("_executorDequeueDatabaseTasks", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            databaseWrites.RunAsync().Wait(TimeSpan.FromSeconds(60));
        }

        public void Dispose()
        {
            // The job storage writes a stored job in the background, into the database its (static) connection string names
            // by then: the writes of this server are waited for, so none of its jobs lands in the next one's database.
            this.WaitForJobStorageWrites();
            this.JobManager.Dispose();
            this.TemplateManager.Dispose();
            try
            {
                Directory.Delete(this.DataDirectory, true);
            }
            catch (IOException)
            {
            }
        }

        private static T Answer<T>(Func<IMethodCallMessage, object> answer)
        {
            return (T)new InterfaceAnswer(typeof(T), answer).GetTransparentProxy();
        }

        private sealed class InterfaceAnswer : RealProxy
        {
            private readonly Func<IMethodCallMessage, object> _answer;

            public InterfaceAnswer(Type type, Func<IMethodCallMessage, object> answer)
                : base(type)
            {
                _answer = answer;
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                var result = _answer(call);
                var returnType = (call.MethodBase as System.Reflection.MethodInfo)?.ReturnType;
                if (result == null && returnType != null && returnType.IsValueType && returnType != typeof(void))
                {
                    result = Activator.CreateInstance(returnType);
                }

                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}

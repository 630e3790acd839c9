using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Server;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// What the mailbox, notification and log managers get from the running online server: its settings naming a
    /// temporary data and mailbox directory, and a session and callback manager that record what is called back to
    /// the client.
    /// </summary>
    public sealed class MailboxServerContext : IDisposable
    {
        public MailboxServerContext()
        {
            this.DataDirectory = Path.Combine(Path.GetTempPath(), "lantavo-mailbox-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.DataDirectory);
            this.ServerSetting = new LantavoServerSetting
            {
                DatabaseDirectory = this.DataDirectory,
                MailboxDirectory = Path.Combine(this.DataDirectory, "Mailbox"),
                MailboxAuthenticationTimer = 1000
            };
            var networkSetting = new LantavoNetworkSetting { IpAddress = "127.0.0.1" };
            this.SettingManager = Answer<ILantavoSettingManager>(call =>
            {
                switch (call.MethodName)
                {
                    case "get_ServerSetting": return this.ServerSetting;
                    case "get_ServerType": return LantavoServerType.Online;
                    case "get_NetworkSetting": return networkSetting;
                    case "get_ServerDataDirectory": return this.DataDirectory;
                    case "RefreshNetworkSetting": return false;
                    case "get_ScanCounter": return new LantavoScanCounter();
                    case "get_CurrentCulture": return CultureInfo.GetCultureInfo("en-US");
                    default: return null;
                }
            });
            var callback = Answer<ILantavoServiceCallback>(call =>
            {
                this.Callbacks.Enqueue(call);
                return null;
            });
            var session = new LantavoSessionInfo(Guid.NewGuid(), LantavoClientTypes.RichClient, null);
            this.SessionManager = Answer<ILantavoSessionManager>(call =>
            {
                switch (call.MethodName)
                {
                    case "GetCurrentSessionInfo": return session;
                    case "GetCallbackChannel": return callback;
                    default: return null;
                }
            });
            this.FileTransferManager = Answer<ILantavoFileTransferManager>(call => null);
            this.CallbackManager = Answer<ILantavoCallbackManager>(call =>
            {
                if (call.MethodName == "Execute")
                {
                    ((Action<ILantavoServiceCallback>)call.InArgs[1])(callback);
                }

                return null;
            });
        }

        public string DataDirectory { get; }

        public LantavoServerSetting ServerSetting { get; }

        public ILantavoSettingManager SettingManager { get; }

        public ILantavoSessionManager SessionManager { get; }

        public ILantavoFileTransferManager FileTransferManager { get; }

        public ILantavoCallbackManager CallbackManager { get; }

        /// <summary> The calls of the client callback, in their order. </summary>
        public ConcurrentQueue<IMethodCallMessage> Callbacks { get; } = new ConcurrentQueue<IMethodCallMessage>();

        public void Dispose()
        {
            Directory.Delete(this.DataDirectory, true);
        }

        /// <summary>
        /// An implementation of <typeparamref name="T"/> whose calls <paramref name="answer"/> answers.
        /// </summary>
        public static T Answer<T>(Func<IMethodCallMessage, object> answer)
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
                var returnType = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                var result = _answer(call) ?? (returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}

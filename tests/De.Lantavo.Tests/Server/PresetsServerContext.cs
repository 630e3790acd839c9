using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using De.DorraRo;
using De.Lantavo.Server;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// What the preset managers get from the running server: the setting manager's server setting
    /// naming a temporary data directory, and a session manager that records the changes announced
    /// to all clients.
    /// </summary>
    public sealed class PresetsServerContext : IDisposable
    {
        public PresetsServerContext()
        {
            this.DataDirectory = Path.Combine(Path.GetTempPath(), "lantavo-presets-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.DataDirectory);
            var serverSetting = new LantavoServerSetting { DatabaseDirectory = this.DataDirectory };
            this.SettingManager = new InterfaceAnswer<ILantavoSettingManager>(call => call.MethodName == "get_ServerSetting" ? serverSetting : null).Instance;
            this.SessionManager = new InterfaceAnswer<ILantavoSessionManager>(call =>
            {
                if (call.MethodName == nameof(ILantavoSessionManager.AddChangeInfoToAllClients))
                    this.AnnouncedChanges.Add((LantavoChanges)call.InArgs[0]);
                return null;
            }).Instance;
        }

        public string DataDirectory { get; }

        public ILantavoSettingManager SettingManager { get; }

        public ILantavoSessionManager SessionManager { get; }

        public List<LantavoChanges> AnnouncedChanges { get; } = new List<LantavoChanges>();

        public void Dispose()
        {
            Directory.Delete(this.DataDirectory, true);
        }

        private sealed class InterfaceAnswer<T> : RealProxy
        {
            private readonly Func<IMethodCallMessage, object> _answer;

            public InterfaceAnswer(Func<IMethodCallMessage, object> answer)
                : base(typeof(T))
            {
                _answer = answer;
            }

            public T Instance
            {
                get { return (T)this.GetTransparentProxy(); }
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                return new ReturnMessage(_answer(call), null, 0, call.LogicalCallContext, call);
            }
        }
    }
}

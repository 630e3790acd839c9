using System;
using System.Threading;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Server;

namespace De.Lantavo.Server.Host
{
    /// <summary>
    /// The server's start: starts the tracer (its file is named in the settings file), opens the service host for the online
    /// server type and runs until stopped.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            LantavoTracer.Init(new LantavoTracerCore(null));
            var stopped = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stopped.Set(); };
            var hostManager = new LantavoServiceHostManager(LantavoServerType.Online);
            hostManager.Create();
            Console.WriteLine("Lantavo server started. Press Ctrl+C to stop.");
            stopped.WaitOne();
            hostManager.Shutdown();
            LantavoTracer.Quit();
            return 0;
        }
    }
}

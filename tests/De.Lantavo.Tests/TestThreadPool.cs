namespace De.Lantavo.Tests
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading;

    /// <summary>
    /// The test classes run side by side and many of them wait on work of the thread pool; enough pool threads from
    /// the start keep those waits from running into their time limits while the pool grows.
    /// </summary>
    internal static class TestThreadPool
    {
        [ModuleInitializer]
        internal static void Initialize()
        {
            int worker, completionPort;
            ThreadPool.GetMinThreads(out worker, out completionPort);
            ThreadPool.SetMinThreads(Math.Max(worker, 64), Math.Max(completionPort, 64));
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Marks a method the runtime runs when the test assembly is loaded (the framework of the tests does not have it).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

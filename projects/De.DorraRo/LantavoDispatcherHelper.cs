namespace De.DorraRo
{
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Windows.Threading;

    /// <summary>
    /// Runs work on the thread of the application's dispatcher, where user interface objects live; without an
    /// application dispatcher (services, tests, Mono) the work runs on the calling thread.
    /// </summary>
    public static class LantavoDispatcherHelper
    {
        /// <summary>
        /// Runs the action with normal priority.
        /// </summary>
        public static Task RunAsync(Action action)
        {
            return RunNormalPriorityAsync(action);
        }

        /// <summary>
        /// Runs the action with normal priority.
        /// </summary>
        public static Task RunNormalPriorityAsync(Action action)
        {
            return RunNormalPriorityAsync<object>(() => { action(); return null; });
        }

        /// <summary>
        /// Runs the function with normal priority and gives its result.
        /// </summary>
        public static Task<T> RunNormalPriorityAsync<T>(Func<T> func)
        {
            return Run(func, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Runs the action with background priority.
        /// </summary>
        public static Task RunLowPriorityAsync(Action action)
        {
            return Run<object>(() => { action(); return null; }, DispatcherPriority.Background);
        }

        private static Task<T> Run<T>(Func<T> func, DispatcherPriority priority)
        {
            if (func == null) throw new ArgumentNullException(nameof(func));

            var dispatcher = GetDispatcher();
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                return InvokeOnDispatcher(dispatcher, func, priority);
            }

            var completion = new TaskCompletionSource<T>();
            try
            {
                completion.SetResult(func());
            }
            catch (Exception ex)
            {
                completion.SetException(ex);
            }
            return completion.Task;
        }

        private static Dispatcher GetDispatcher()
        {
            try
            {
                return GetApplicationDispatcher();
            }
            catch (FileNotFoundException)
            {
                // No WPF here (Mono): the calling thread is used.
                return null;
            }
        }

        /// <summary>
        /// Kept apart so that the operation type of the dispatcher, which Mono's WindowsBase lacks, is loaded only when
        /// there is a dispatcher.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Task<T> InvokeOnDispatcher<T>(Dispatcher dispatcher, Func<T> func, DispatcherPriority priority)
        {
            return dispatcher.InvokeAsync(func, priority).Task;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dispatcher GetApplicationDispatcher()
        {
            return System.Windows.Application.Current?.Dispatcher;
        }
    }
}

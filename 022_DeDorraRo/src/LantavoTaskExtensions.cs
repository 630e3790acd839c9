namespace De.DorraRo
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Helpers for tasks.
    /// </summary>
    public static class LantavoTaskExtensions
    {
        /// <summary>
        /// A task that has already completed.
        /// </summary>
        public static Task CreateCompletedTask()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// A task function that runs the action synchronously and returns a completed task.
        /// </summary>
        public static Func<Task> CreateCompletedTaskFunction(Action action)
        {
            return () =>
            {
                action();
                return CreateCompletedTask();
            };
        }

        /// <summary>
        /// Lets the task run without waiting for it; a failure is traced with the name.
        /// </summary>
        /// <summary>
        /// Waits for the task and throws its first exception itself.
        /// </summary>
        public static void WaitSync(this Task task)
        {
            task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Waits for the task and gives its result; throws its first exception itself.
        /// </summary>
        public static T WaitSync<T>(this Task<T> task)
        {
            return task.GetAwaiter().GetResult();
        }

        public static void WaitNot(this Task task, string name)
        {
            task?.ContinueWith(t => LantavoTracer.TraceException(t.Exception, "Task '{0}' failed.", name), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}

namespace De.DorraRo
{
    using System;
    using System.Threading;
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
        /// A task that has already completed with the result.
        /// </summary>
        public static Task<T> CreateCompletedTask<T>(this T result)
        {
            return Task.FromResult(result);
        }

        /// <summary>
        /// The task function as one that takes a cancellation token (and ignores it).
        /// </summary>
        public static Func<CancellationToken, Task> ExtendByCancellationToken(this Func<Task> function)
        {
            return token => function();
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

        /// <summary>
        /// Lets the task run without waiting for it; a failure is traced with the name.
        /// </summary>
        public static void WaitNot(this Task task, string name)
        {
            task?.ContinueWith(t => LantavoTracer.TraceException(t.Exception, "Task '{0}' failed.", name), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Lets the task run without waiting for it; a failure is observed but not traced.
        /// </summary>
        public static void WaitNotWithoutTracing(this Task task)
        {
            task?.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Lets the task run without waiting for it; a failure is traced with the name when asked and handed to
        /// onError, and onCompleted runs after the task whatever its end.
        /// </summary>
        public static void WaitNot(this Task task, string name, bool traceException, Action<Exception> onError, Action<Task> onCompleted)
        {
            task?.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    if (traceException)
                    {
                        LantavoTracer.TraceException(t.Exception, "Task '{0}' failed.", name);
                    }

                    onError?.Invoke(t.Exception);
                }

                onCompleted?.Invoke(t);
            });
        }
    }
}

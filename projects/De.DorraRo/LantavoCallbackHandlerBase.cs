using System;

namespace De.DorraRo
{
  /// <summary>
  /// Base of the client callback objects: forwards one service callback to the handler that is
  /// registered for its area. A missing (null) handler drops the call.
  /// </summary>
  public abstract class LantavoCallbackHandlerBase
  {
    protected LantavoCallbackHandlerBase()
    {
    }

    /// <summary>
    /// Runs the callback on the handler. With catchExceptions a failure of the handler is traced
    /// and does not go back to the service; otherwise it reaches the service as the call's fault.
    /// </summary>
    protected void ForwardCallback<T>(T handler, Action<T> callback, bool catchExceptions = false)
      where T : class
    {
      if (handler == null)
      {
        LantavoTracer.TraceWarning("No handler of type {0} is registered; the callback is dropped.", typeof(T).Name);
        return;
      }

      if (!catchExceptions)
      {
        callback(handler);
        return;
      }

      try
      {
        callback(handler);
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex, "The callback handler {0} failed.", typeof(T).Name);
      }
    }

    /// <summary>
    /// Runs a two-way callback on the handler and returns its answer; without a handler the
    /// answer is the default of R.
    /// </summary>
    protected R ForwardCallback<T, R>(T handler, Func<T, R> callback)
      where T : class
    {
      if (handler == null)
      {
        LantavoTracer.TraceWarning("No handler of type {0} is registered; the callback answers {1}.", typeof(T).Name, default(R));
        return default(R);
      }

      return callback(handler);
    }
  }
}

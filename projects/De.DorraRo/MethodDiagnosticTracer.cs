namespace De.DorraRo
{
    /// <summary>
    /// Traces the entry into and the exit from asynchronous methods (which <see cref="LantavoTraceEntryExitAttribute"/>
    /// cannot follow).
    /// </summary>
    public static class MethodDiagnosticTracer
    {
        /// <summary>
        /// Traces that the method of the class started.
        /// </summary>
        public static void TraceInAsync(string className, string methodName)
        {
            LantavoTracer.TraceDebug("-> {0}.{1} (async)", className, methodName);
        }

        /// <summary>
        /// Traces that the method of the class ended.
        /// </summary>
        public static void TraceOutAsync(string className, string methodName)
        {
            LantavoTracer.TraceDebug("<- {0}.{1} (async)", className, methodName);
        }
    }
}

namespace De.Lantavo.Client.Common.Helpers
{
    using System;

    /// <summary>
    /// Starts and stops a named background service, waiting no longer than the given timeout. Each
    /// method returns false if the service did not reach the requested state in time.
    /// </summary>
    public interface ILantavoServiceHelper
    {
        /// <summary>
        /// Starts the service.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns>true, if the service could be started</returns>
        bool StartService(string serviceName, TimeSpan timeout);

        /// <summary>
        /// Stops the service.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns>true, if the service could be stopped</returns>
        bool StopService(string serviceName, TimeSpan timeout);
    }
}

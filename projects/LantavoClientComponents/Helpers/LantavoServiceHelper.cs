/*
 * Starts or stops a Windows service by name, waits up to a timeout for the target state and
 * reports success as a bool instead of throwing.
 */
using System;
using System.ServiceProcess;
using De.DorraRo;

namespace De.Lantavo.Client.Common.Helpers
{
    public class LantavoServiceHelper : ILantavoServiceHelper
    {
        [LantavoTraceEntryExit]
        public bool StartService(string serviceName, TimeSpan timeOut)
        {
            var success = false;
            using (var controller = new ServiceController(serviceName))
            {
                try
                {
                    // Any failure, such as an unknown service, a service that cannot be started or
                    // the wait timing out, is traced and yields false.
                    controller.Start();
                    controller.WaitForStatus(ServiceControllerStatus.Running, timeOut);
                    success = true;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }

            return success;
        }

        [LantavoTraceEntryExit]
        public bool StopService(string serviceName, TimeSpan timeOut)
        {
            var success = false;
            using (var controller = new ServiceController(serviceName))
            {
                try
                {
                    // Mirrors StartService: failures, including a timeout while waiting for
                    // Stopped, are traced and give false.
                    controller.Stop();
                    controller.WaitForStatus(ServiceControllerStatus.Stopped, timeOut);
                    success = true;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }

            return success;
        }
    }
}

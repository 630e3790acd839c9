/*
 * Turns exceptions that escape a WCF service operation into fault messages whose detail type
 * matches the exception's runtime type. HandleError decides which errors count as handled, and
 * ProvideFault rethrows the error so that ordered catch clauses pick the matching ToFaultException
 * overload by static type.
 */
using System;

using De.DorraRo;
using De.DorraRo.Exceptions;

using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace De.Lantavo.Exceptions {
    /// <summary>
    /// Installed on each channel dispatcher by LantavoServerErrorHandlerBehaviorAttribute; turns
    /// unhandled service errors into typed faults.
    /// </summary>
    public sealed class LantavoServerErrorHandler : IErrorHandler {
        public bool HandleError(Exception error) {
            // Returns true for every error except FaultException and
            // LantavoConcurrentLogOnException, so WCF is told that only those two were not handled
            // here.
            return (!(error is FaultException) && !(error is LantavoConcurrentLogOnException));
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault) {
            LantavoTracer.TraceException(error);
            // A null error or an existing FaultException leaves fault untouched, so WCF keeps the
            // fault it already has for those.
            if ((error != null) && !(error is FaultException)) {
                try {
                    try {
                        // Rethrowing dispatches on the runtime type. ArgumentNullException must
                        // come before ArgumentException, its base, and each typed catch variable
                        // selects its overload. For example, a LantavoStorageException yields a
                        // LantavoServiceStorageFaultDetail fault.
                        throw error; }
                    #pragma warning disable 168
                    catch (ArgumentNullException err1) { fault = err1.ToFaultException().ToFaultMessage(version);}
                    catch ( ArgumentException err2 ) { fault = err2.ToFaultException().ToFaultMessage(version); }
                    catch (LantavoStorageException err3) { fault = err3.ToFaultException().ToFaultMessage(version); }
                    catch (LantavoOperationFailedException err4) { fault = err4.ToFaultException().ToFaultMessage(version); }
                    catch (LantavoConcurrentLogOnException err5) { fault = err5.ToFaultException().ToFaultMessage(version); }
                    #pragma warning restore 168
                    catch ( Exception err6 ) { fault = err6.ToFaultException().ToFaultMessage(version); }
                }
                catch ( Exception exc ) {
                    // If the conversion itself throws, fault is cleared and the conversion failure
                    // is traced in place of the fault.
                    fault = null;
                    LantavoTracer.TraceException(exc);
                }
            }
        }
    }
}

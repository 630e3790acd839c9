/*
 * A service-class attribute that WCF runs as a service behavior when the host opens. It registers
 * a LantavoServerErrorHandler on each channel dispatcher of the host. Binding parameters and
 * validation are left as empty hooks.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace De.Lantavo.Exceptions {
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class LantavoServerErrorHandlerBehaviorAttribute : Attribute, IServiceBehavior {
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) {
            // With no host there are no channel dispatchers to change.
            if (serviceHostBase == null) {
                return;
            }
            // Each dispatcher gets its own handler instance. For example, a dispatcher holding
            // only an unrelated handler folds to false and gets one added.
            foreach (ChannelDispatcher cd in serviceHostBase.ChannelDispatchers) {
                // Skips dispatchers that already hold an LantavoServerErrorHandler, so at most one is
                // added even if the behavior runs twice.
                if (!cd.ErrorHandlers.Aggregate(false, (hasSEH, eh) => (hasSEH || (eh is LantavoServerErrorHandler)))) {
                    cd.ErrorHandlers.Add(new LantavoServerErrorHandler());
                }
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) {

        }
    }
}

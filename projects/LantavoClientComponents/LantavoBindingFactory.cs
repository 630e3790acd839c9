using System.ServiceModel;
using System.ServiceModel.Channels;
using De.DorraRo;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Creates Bindings
    /// </summary>
    public class LantavoBindingFactory : ILantavoBindingFactory
    {
        /// <summary>
        /// Gets or sets the BindingConfiguratorLocator.
        /// </summary>
        /// <value>
        /// The ILantavoBindingConfiguratorLocator.
        /// </value>
        private ILantavoBindingConfiguratorLocator BindingConfiguratorLocator { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoBindingFactory"/> class.
        /// </summary>
        /// <param name="bindingConfiguratorLocator">The ILantavoBindingConfiguratorLocator instance.</param>
        public LantavoBindingFactory(ILantavoBindingConfiguratorLocator bindingConfiguratorLocator)
        {
            // A null locator is accepted here, and CreateBindingFor will then throw
            // NullReferenceException.
            BindingConfiguratorLocator = bindingConfiguratorLocator;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoBindingFactory"/> class.
        /// </summary>
        public LantavoBindingFactory()
        {
            BindingConfiguratorLocator = new LantavoDefaultBindingConfiguratorLocator();
            // These two registrations are the only bindings CreateBindingFor asks for, so a
            // locator passed in must register both types.
            BindingConfiguratorLocator.Register<NetTcpBinding, LantavoNetTcpConfigurator>();
            BindingConfiguratorLocator.Register<NetNamedPipeBinding, LantavoNamedPipeConfigurator>();
        }

        /// <summary>
        /// Creates a binding for the given connection settings.
        /// </summary>
        /// <param name="setting">Client Settings</param>
        /// <returns>
        /// NET binding
        /// </returns>
        public Binding CreateBindingFor(ILantavoClientConnectionSettingReadOnly setting)
        {
            Binding binding = null;

            // A null setting returns null without tracing anything.
            if (setting != null)
            {
                // Offline mode always uses a named pipe, whatever ClientConnectionType is set to.
                if (setting.WorkingOffline)
                {
                    binding = BindingConfiguratorLocator.GetConfiguratorFor<NetNamedPipeBinding>().CreateAndConfigureBinding(setting);
                }
                else
                {
                    // Online the automatic type connects as NetTcp; other types than these and Pipes leave
                    // the binding null, and the error trace below reports it.
                    switch (setting.ClientConnectionType)
                    {
                        case LantavoClientConnectionType.OnlineOfflineAuto:
                        case LantavoClientConnectionType.NetTcp:
                            binding = BindingConfiguratorLocator.GetConfiguratorFor<NetTcpBinding>().CreateAndConfigureBinding(setting);
                            break;

                        case LantavoClientConnectionType.Pipes:
                            binding = BindingConfiguratorLocator.GetConfiguratorFor<NetNamedPipeBinding>().CreateAndConfigureBinding(setting);
                            break;
                    }
                }

                // A configurator that returns null is also traced here; the caller still gets null
                // and must handle it.
                if (binding == null)
                {
                    LantavoTracer.TraceError("The client connection type {0} could not be handled (WorkingOffline={1}).", setting.ClientConnectionType, setting.WorkingOffline);
                }
            }

            return binding;
        }
    }
}

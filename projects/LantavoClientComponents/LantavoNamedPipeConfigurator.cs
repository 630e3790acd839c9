using System;
using System.ServiceModel;
using De.DorraRo;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Configures and initializes a binding that can be used by a ChannelFactory to connect to a WCF service
    /// </summary>
    public class LantavoNamedPipeConfigurator : LantavoConfiguratorBase, ILantavoBindingConfigurator<NetNamedPipeBinding>
    {
        #region ILantavoBindingConfigurator implementation

        /// <summary>
        /// Create a ready to use binding pre-initialized and configured with settings defined for this application
        /// </summary>
        /// <param name="setting">for the binding</param>
        /// <returns>Configured binding</returns>
        [LantavoTraceEntryExit]
        public NetNamedPipeBinding CreateAndConfigureBinding(ILantavoClientConnectionSettingReadOnly setting)
        {
            // The setting is required; it decides the transport security mode.
            if (setting == null)
            {
                throw new ArgumentNullException("setting");
            }

            // All three size limits share MaxBufferSize. In WCF's default buffered transfer mode,
            // MaxBufferSize must equal MaxReceivedMessageSize, or the binding is rejected.
            // UseSecuredConnection selects Transport security; otherwise messages travel with
            // security mode None.
            var binding = new NetNamedPipeBinding
                              {
                                  MaxReceivedMessageSize = MaxBufferSize,
                                  MaxBufferSize = MaxBufferSize,
                                  MaxBufferPoolSize = MaxBufferSize,
                                  ReceiveTimeout = ReceiveTimeout,
                                  Security = { Mode = (setting.UseSecuredConnection ? NetNamedPipeSecurityMode.Transport : NetNamedPipeSecurityMode.None) }
                              };
            
            return binding;
        }

        #endregion
    }
}

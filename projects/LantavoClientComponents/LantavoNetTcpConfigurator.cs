using System;
using System.ServiceModel;
using De.DorraRo;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Configures and initializes a net.tcp binding that can be used by a ChannelFactory to connect to a WCF service
    /// </summary>
    public class LantavoNetTcpConfigurator : LantavoConfiguratorBase, ILantavoBindingConfigurator<NetTcpBinding>
    {
        #region ILantavoBindingConfigurator implementation

        /// <summary>
        /// Create a ready to use binding pre-initialized and configured with settings defined for this application
        /// </summary>
        /// <param name="setting">for the binding</param>
        /// <returns>Configured binding</returns>
        [LantavoTraceEntryExit]
        public NetTcpBinding CreateAndConfigureBinding(ILantavoClientConnectionSettingReadOnly setting)
        {
            if (setting == null)
            {
                throw new ArgumentNullException("setting");
            }

            // The reader quotas match the server's tcp endpoint; UseSecuredConnection selects
            // Transport security without client credentials, else None.
            var binding = new NetTcpBinding
                              {
                                  MaxReceivedMessageSize = MaxBufferSize,
                                  MaxBufferSize = MaxBufferSize,
                                  MaxBufferPoolSize = MaxBufferSize,
                                  ReceiveTimeout = ReceiveTimeout,
                                  ReaderQuotas = { MaxDepth = 256, MaxArrayLength = int.MaxValue, MaxStringContentLength = 5242880, MaxNameTableCharCount = int.MaxValue },
                                  Security = { Mode = (setting.UseSecuredConnection ? SecurityMode.Transport : SecurityMode.None) }
                              };
            binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
            // Mono's binding has no reliable session object (reliable sessions are off on both sides).
            if (binding.ReliableSession != null)
            {
                binding.ReliableSession.InactivityTimeout = TwoMinuteInactivityTimeout;
            }

            return binding;
        }

        #endregion
    }
}

namespace De.DorraRo
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;
    using System.ServiceModel;
    using System.ServiceModel.Description;

    /// <summary>
    /// Class that implements a ServiceHost which is used for self-hosting the communication 
    /// through WCF. This specific implementation allows the developer to specify an anonymous 
    /// function (delegate) that creates objects implementing the IDataService. This implementation 
    /// may raise an AddressAlreadyInUseException exception if the LantavoService is already running in 
    /// another instance.
    /// </summary>
    /// <typeparam name="TContract">interface that will be the WCF service contract (must be a generic service interface like ILantavoCoreDataService or ILantavoEventHistoryDataService)</typeparam>
    /// <typeparam name="THosted">object that implements the service TContract</typeparam>
    public class LantavoServiceHost<TContract, THosted> : ServiceHost where THosted : TContract, IDisposable
    {
        /// <summary>
        /// Constant string that defines the ServiceVersion for the .NET named pipe.
        /// </summary>
        private const string ServiceVersion = "1.0.0.0";

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoServiceHost&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="getInstance">Func delegate that creates and optionally initializes a T object</param>
        /// <param name="baseAddresses">array with the address(es) at which this service should be hosted</param>
        public LantavoServiceHost(Func<THosted> getInstance, params Uri[] baseAddresses)
            : base(typeof(THosted), baseAddresses)
        {
            if (getInstance == null)
            {
                // Registering the provider on every implemented contract makes WCF use getInstance
                // for all of them, and each one gets its own provider instance.
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => getInstance));
            }

            foreach (var contractDescription in this.ImplementedContracts.Values)
            {
                contractDescription.Behaviors.Add(new LantavoInstanceProvider<THosted>(getInstance));
            }

            // Mono's dispatcher accepts no new session while as many are open as the smaller of its calls' and
            // sessions' limits (16 and 10 by default there); the .NET Framework allows 100 sessions a processor.
            if (LantavoNewTools.IsMono() && this.Description.Behaviors.Find<ServiceThrottlingBehavior>() == null)
            {
                this.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentCalls = 100 * Environment.ProcessorCount, MaxConcurrentSessions = 100 * Environment.ProcessorCount });
            }
        }

        /// <summary>
        /// Performs all LANTAVO specific configurations for the TCP/IP connection between an LANTAVO client
        /// and an LANTAVO server/service.
        /// </summary>
        /// <param name="useTransportSecurity">true if network communication should be encrypted by SSL; false if network communication should be left unencrypted</param>
        /// <param name="certificateThumbprint">string with the thumbprint of the certificate that should be used to encrypt the network connection</param>
        /// <param name="certificate">certificate that should be used to encrypt the network connection</param>
        public void SetupTcpEndpointAndBinding(bool useTransportSecurity, string certificateThumbprint, X509Certificate2 certificate)
        {
            X509Certificate2 cert = null;
            string localHostName = string.Empty;
            X509Store store = null;

            // ---------------------------------------------------------------------
            // --- common binding definition used for all TCP/IP related endpoints --
            // ---------------------------------------------------------------------

            // Create the binding which will be used for the EndPoint for TCP/IP
            // connections (IPv4 and IPv6)
            NetTcpBinding tcpBinding = new NetTcpBinding();
            tcpBinding.Name = "LantavoNetTcpBinding";

            // Set the maximum message size
            tcpBinding.MaxReceivedMessageSize = 2147483647;
            // An infinite receive timeout keeps idle sessions open instead of letting WCF close
            // them.
            tcpBinding.ReceiveTimeout = TimeSpan.MaxValue;

            // Set the maximum message sizes
            tcpBinding.ReaderQuotas.MaxDepth = 256;
            tcpBinding.ReaderQuotas.MaxArrayLength = 0x7fffffff;    // Integer.MaxValue
            // 5242880 is 5 MB, which is the limit for any single string in a received message.
            tcpBinding.ReaderQuotas.MaxStringContentLength = 5242880;
            tcpBinding.ReaderQuotas.MaxBytesPerRead = 4096;
            tcpBinding.ReaderQuotas.MaxNameTableCharCount = 0x7fffffff; // Integer.MaxValue

            // Now verify whether we should use Transport security mode or not.
            if (useTransportSecurity)
            {
                // Change the security mode to "Transport"
                tcpBinding.Security.Mode = SecurityMode.Transport;
                // Transport security here encrypts the traffic using only the server certificate;
                // clients are not authenticated.
                tcpBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;

                // if the config file defines a the thumbprint of the certificate then try to get that one
                if (!string.IsNullOrEmpty(certificateThumbprint))
                {
                    try
                    {
                        store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                        store.Open(OpenFlags.ReadOnly);

                        // Try to find the certificate by thumbprint
                        cert = store.Certificates.Find(X509FindType.FindByThumbprint, certificateThumbprint, false).OfType<X509Certificate2>().FirstOrDefault();
                    }
                    finally
                    {
                        if (store != null)
                        {
                            store.Close();
                        }
                    }
                }

                // if no correct certificate was found by thumbprint and an
                // X509Certificate2 object was injected, use that one.
                if (cert == null && certificate != null)
                {
                    cert = certificate;
                }

                // If no certificate has been configured then try to 
                // find a certificate using the hostname.
                if (cert == null)
                {
                    try
                    {
                        store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                        store.Open(OpenFlags.ReadOnly);

                        // Get the hostname of the local machine
                        localHostName = Dns.GetHostEntry("LocalHost").HostName;

                        // Try to find the certificate by hostname
                        cert = store.Certificates.Find(X509FindType.FindBySubjectName, localHostName, false).OfType<X509Certificate2>().FirstOrDefault();
                    }
                    finally
                    {
                        if (store != null)
                        {
                            store.Close();
                        }
                    }
                }
            }
            else
            {
                // Change the security mode for the binding to "None"
                tcpBinding.Security.Mode = SecurityMode.None;

                LantavoTracer.TraceInfo("Transport security was not requested.");
            }

            // Set the certificate in case that useSSL is true
            if (useTransportSecurity)
            {
                if (cert != null)
                {
                    // According to http://www.codeproject.com/KB/WCF/ServiceCertVal.aspx
                    // we need to set the Certificate here if useSSL is "true"
                    // And in case we use useSSL false and an incorrectly configured certificate things will still work because we didn't use SSL :)
                    this.Credentials.ServiceCertificate.Certificate = cert;
                    LantavoTracer.TraceInfo("Enabled transport security using the certificate {0} with thumbprint '{1}'.", cert.Subject, cert.Thumbprint);
                }
                else
                {
                    // When no certificate is found the endpoint is still added with Transport
                    // mode, so opening the host is expected to fail instead of falling back to
                    // plain traffic.
                    LantavoTracer.TraceWarning("Although 'useTransportSecurity' is set to true, we cannot identify a valid certificate using thumbprint '{0}' or Hostname '{1}'.", certificateThumbprint, localHostName);
                }
            }

            // Add the Endpoint to the Host.
            this.AddServiceEndpoint(typeof(TContract), LantavoCallbackReplyBindingElement.ForRuntime(tcpBinding), "net.tcp://localhost:9888/LantavoServiceTcp/" + ServiceVersion);
        }

        /// <summary>
        /// Performs all LANTAVO specific configurations for the Named Pipe connection.
        /// </summary>
        public void SetupOfflineEndpointAndBinding()
        {
            // Initialize the WCF stuff (EndPoints and Binding)

            // ---------------------------
            // --- named pipe endpoint ---
            // ---------------------------

            // Create the binding which will be used for the EndPoint for LANTAVO Named Pipe connections
            NetNamedPipeBinding namedPipeBinding = new NetNamedPipeBinding();
            namedPipeBinding.MaxReceivedMessageSize = 2147483647;
            namedPipeBinding.MaxBufferSize = 0x7fffffff;                // Integer.Max.
            namedPipeBinding.MaxBufferPoolSize = 2147483647;
            namedPipeBinding.ReceiveTimeout = TimeSpan.MaxValue;        // Don't run in timeouts when responses to waiting.

            // Change the security mode to "None" (defaults to "Transport")
            namedPipeBinding.Security.Mode = NetNamedPipeSecurityMode.None;

            // Add the Endpoint to the Host.
            this.AddServiceEndpoint(typeof(TContract), namedPipeBinding, "net.pipe://localhost/LantavoServiceOffline/" + ServiceVersion);
        }
    }
}

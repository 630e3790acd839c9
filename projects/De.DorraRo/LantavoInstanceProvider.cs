namespace De.DorraRo
{
    using System;
    using System.Linq.Expressions;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;

    /// <summary>
    /// Class that defines the location from the WCF code can identify a DataService 
    /// instance. This should only be used when the DataService object is hosted by 
    /// the LantavoServiceHost class.
    /// </summary>
    /// <typeparam name="TInstance">object that implements the service interface</typeparam>
    public class LantavoInstanceProvider<TInstance> : IInstanceProvider, IContractBehavior where TInstance : IDisposable
    {
        /// <summary>
        /// This factory is called once for every instance that WCF requests, so each call may
        /// return a new object.
        /// </summary>
        private readonly Func<TInstance> _getInstance;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoInstanceProvider&lt;TInstance&gt;"/> class.
        /// </summary>
        /// <param name="getInstance">Func delegate that creates and optionally initializes a TInstance object</param>
        public LantavoInstanceProvider(Func<TInstance> getInstance)
        {
            if (getInstance == null)
            {
                throw new ArgumentNullException("getInstance");
            }

            this._getInstance = getInstance;
        }

        #region IInstanceProvider Members

        /// <summary>
        /// From the System.ServiceModel.Dispatcher.IInstanceProvider interface.
        /// </summary>
        /// <param name="instanceContext">InstanceContext object</param>
        /// <param name="message">Message object</param>
        /// <returns>TInstance object or null</returns>
        public object GetInstance(InstanceContext instanceContext, Message message)
        {
            // The message is ignored, so every request gets an instance from the same factory
            // regardless of its content.
            return this.GetInstance(instanceContext);
        }

        /// <summary>
        /// From the System.ServiceModel.Dispatcher.IInstanceProvider interface.
        /// </summary>
        /// <param name="instanceContext">InstanceContext object</param>
        /// <returns>TInstance object or null</returns>
        public object GetInstance(InstanceContext instanceContext)
        {
            return this._getInstance();
        }

        /// <summary>
        /// From the System.ServiceModel.Dispatcher.IInstanceProvider interface.
        /// </summary>
        /// <param name="instanceContext">InstanceContext object</param>
        /// <param name="instance">TInstance object that should be disposed</param>
        public void ReleaseInstance(InstanceContext instanceContext, object instance)
        {
            ((IDisposable)instance).Dispose();
        }

        #endregion

        #region IContractBehavior Members

        /// <summary>
        /// From the System.ServiceModel.Description.IContractBehavior interface.
        /// </summary>
        /// <param name="contractDescription">ContractDescription object not used</param>
        /// <param name="endpoint">ServiceEndpoint object not used</param>
        /// <param name="bindingParameters">BindingParameterCollection object not used</param>
        public void AddBindingParameters(ContractDescription contractDescription, ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// From the System.ServiceModel.Description.IContractBehavior interface.
        /// </summary>
        /// <param name="contractDescription">ContractDescription object not used</param>
        /// <param name="endpoint">ServiceEndpoint object not used</param>
        /// <param name="clientRuntime">ClientRuntime object not used</param>
        public void ApplyClientBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        /// <summary>
        /// From the System.ServiceModel.Description.IContractBehavior interface.
        /// </summary>
        /// <param name="contractDescription">ContractDescription object</param>
        /// <param name="endpoint">ServiceEndpoint object</param>
        /// <param name="dispatchRuntime">DispatchRuntime object</param>
        public void ApplyDispatchBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, DispatchRuntime dispatchRuntime)
        {
            if (dispatchRuntime == null)
            {
                throw new ArgumentNullException("dispatchRuntime");
            }

            // Replaces WCF's default instance creation for this endpoint with the factory, which
            // lets hosted types have no parameterless constructor.
            dispatchRuntime.InstanceProvider = this;
        }

        /// <summary>
        /// From the System.ServiceModel.Description.IContractBehavior interface.
        /// </summary>
        /// <param name="contractDescription">ContractDescription object not used</param>
        /// <param name="endpoint">ServiceEndpoint object not used</param>
        public void Validate(ContractDescription contractDescription, ServiceEndpoint endpoint)
        {
        }

        #endregion
    }
}

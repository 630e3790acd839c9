namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using De.DorraRo;
    using De.DorraRo.FileSystem;
    using De.DorraRo.Model;

    /// <summary>
    /// Base of the controllers that work with the server: once constructed (<see cref="FinalizeConstructor"/>) it receives
    /// the service callbacks of the interfaces it implements, runs its executors on the server changes they follow and
    /// loads its data each time the client logs on or off.
    /// </summary>
    public abstract class LantavoController : LantavoControllerBase, ILantavoController
    {
        private readonly List<LantavoTaskExecutionHelper> _executionHelpers = new List<LantavoTaskExecutionHelper>();
        private Func<Task> _doSomethingAsync;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoController"/> class.
        /// </summary>
        protected LantavoController(ILantavoCommunicationContext communicationContext)
            : this(communicationContext, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoController"/> class.
        /// </summary>
        protected LantavoController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager)
            : this(communicationContext, changesManager, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoController"/> class.
        /// </summary>
        protected LantavoController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController)
            : base(false)
        {
            if (communicationContext == null) throw new ArgumentNullException(nameof(communicationContext));

            this.CommunicationContext = communicationContext;
            this.ChangesManager = changesManager;
            this.ConnectionController = connectionController;
            this.ServerVersion = new LantavoVersion(null);
        }

        /// <summary>
        /// Gets the communication context.
        /// </summary>
        protected ILantavoCommunicationContext CommunicationContext { get; }

        /// <summary>
        /// Gets the changes manager.
        /// </summary>
        protected ILantavoChangesManager ChangesManager { get; }

        /// <summary>
        /// Gets the connection controller.
        /// </summary>
        protected ILantavoConnectionController ConnectionController { get; }

        /// <summary>
        /// Gets the type of the server.
        /// </summary>
        public LantavoServerType ServerType
        {
            get { return this.CommunicationContext.ServerType; }
        }

        /// <summary>
        /// Gets the version the server claimed at the last log on.
        /// </summary>
        public LantavoVersion ServerVersion { get; private set; }

        /// <summary>
        /// Completes the construction: registers the callbacks and the changes and loads the data now if logged on (or
        /// if there is no connection) and on each log on and log off.
        /// </summary>
        /// <param name="doSomethingAsync">Runs with each load.</param>
        /// <param name="changeDictionary">The executor of each change.</param>
        /// <param name="additionalExecutionHelpers">Further executors run with each load.</param>
        /// <returns>true</returns>
        protected virtual bool FinalizeConstructor(Func<Task> doSomethingAsync = null, ChangeDictionary changeDictionary = null, params LantavoTaskExecutionHelper[] additionalExecutionHelpers)
        {
            this._doSomethingAsync = doSomethingAsync;
            if (changeDictionary != null)
            {
                this._executionHelpers.AddRange(changeDictionary.Values);
                this.ChangesManager?.RegisterChanges(changeDictionary);
            }
            if (additionalExecutionHelpers != null)
            {
                this._executionHelpers.AddRange(additionalExecutionHelpers.Where(x => x != null));
            }

            this.CommunicationContext.RegisterServiceCallbackHandler(this);

            var connectionController = this.ConnectionController ?? this as ILantavoConnectionController;
            if (connectionController == null)
            {
                this.LoadAsync().WaitNot(this.GetType().Name + ".LoadAsync");
                return true;
            }

            connectionController.LogOnSuccessful += this.ConnectionController_LogOnSuccessful;
            connectionController.PropertyChanged += this.ConnectionController_PropertyChanged;
            if (connectionController.IsLoggedOn)
            {
                this.LoadAsync().WaitNot(this.GetType().Name + ".LoadAsync");
            }
            return true;
        }

        private void ConnectionController_LogOnSuccessful(object sender, LantavoLogOnSuccessfulEventArgs e)
        {
            var versionClaim = e.Claims?.FirstOrDefault(c => c.ClaimType == LantavoClaim.VersionClaimType);
            this.ServerVersion = new LantavoVersion(versionClaim?.Resource as string);
        }

        private void ConnectionController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ILantavoConnectionController.IsLoggedOn))
            {
                this.LoadAsync().WaitNot(this.GetType().Name + ".LoadAsync");
            }
        }

        private async Task LoadAsync()
        {
            try
            {
                var tasks = this._executionHelpers.Distinct().Select(x => x.RunAsync()).ToList();
                if (this._doSomethingAsync != null)
                {
                    tasks.Add(this._doSomethingAsync());
                }
                await Task.WhenAll(tasks).ConfigureAwait(false);
                this.IsInitialized = true;
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Gives the path a download of the category is saved to, and whether an existing file is overwritten.
        /// </summary>
        public virtual Tuple<string, bool> GetDownloadPath(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic)
        {
            LantavoTracer.TraceWarning("{0} accepts no download of {1}.", this.GetType().Name, interactionCategory);
            return null;
        }

        /// <summary>
        /// Informs that a download of the category finished; returns whether it was taken.
        /// </summary>
        public virtual bool InformDownloadFinished(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, bool canceled, string finalFilePath)
        {
            return false;
        }
    }
}

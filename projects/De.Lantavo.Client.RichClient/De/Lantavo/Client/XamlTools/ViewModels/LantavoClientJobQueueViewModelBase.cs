using System;
using System.Collections.ObjectModel;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the views on the server's job queues (monitor, history, store).
    /// </summary>
    public abstract class LantavoClientJobQueueViewModelBase : LantavoControlViewModel
    {
        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoClientJobQueueViewModelBase(ILantavoConnectionController connectionController, ILantavoJobQueuesController jobQueuesController, ILantavoSettingController settingController, ILantavoJobItemsController jobItemsController, ILantavoTargetController targetController, ILantavoScannerController scannerController, ILantavoFeatureManager featureManager, ILantavoAuthenticationProvider authenticationProvider)
            : base()
        {
            this.ConnectionController = connectionController;
            this.JobQueuesController = jobQueuesController;
            this.SettingController = settingController;
            this.JobItemsController = jobItemsController;
            this.TargetController = targetController;
            this.ScannerController = scannerController;
            this.FeatureManager = featureManager;
            this.AuthenticationProvider = authenticationProvider;
        }

        /// <summary>
        /// Gets the connection controller.
        /// </summary>
        public ILantavoConnectionController ConnectionController { get; private set; }

        /// <summary>
        /// Gets the job queues controller.
        /// </summary>
        public ILantavoJobQueuesController JobQueuesController { get; private set; }

        /// <summary>
        /// Gets the setting controller.
        /// </summary>
        public ILantavoSettingController SettingController { get; private set; }

        /// <summary>
        /// Gets the job items controller.
        /// </summary>
        public ILantavoJobItemsController JobItemsController { get; private set; }

        /// <summary>
        /// Gets the target controller.
        /// </summary>
        public ILantavoTargetController TargetController { get; private set; }

        /// <summary>
        /// Gets the scanner controller.
        /// </summary>
        public ILantavoScannerController ScannerController { get; private set; }

        /// <summary>
        /// Gets the feature manager.
        /// </summary>
        public ILantavoFeatureManager FeatureManager { get; private set; }

        /// <summary>
        /// Gets the authentication provider.
        /// </summary>
        public ILantavoAuthenticationProvider AuthenticationProvider { get; private set; }
    

        /// <summary>
        /// Gets the jobs of the queue the view shows.
        /// </summary>
        public ObservableCollection<LantavoJobItemSubset> Jobs { get; private set; }

        /// <summary>
        /// Opens a job of the queue as a new job of the job items controller (its not printed items only when asked).
        /// </summary>
        public Guid OpenJob(LantavoJobItemSubset job, bool onlyNotPrintedItems)
        {
            var jobKey = Guid.NewGuid();
            this.JobItemsController.ConstructNewJobItemFromExisting(jobKey, job.Id, onlyNotPrintedItems, null, false);
            return jobKey;
        }

        /// <summary>
        /// Takes the queue of the view from the job queues controller; the derived constructor calls it as its last step.
        /// </summary>
        protected void FinishConstructor()
        {
            this.Jobs = this.SelectJobs(this.JobQueuesController);
            this.RaisePropertyChanged(nameof(this.Jobs));
        }

        /// <summary>
        /// Selects the queue of the view.
        /// </summary>
        protected abstract ObservableCollection<LantavoJobItemSubset> SelectJobs(ILantavoJobQueuesController jobQueuesController);
    }
}

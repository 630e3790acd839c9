using System;
using System.Collections.ObjectModel;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the job history: the finished jobs of the server's queue.
    /// </summary>
    public abstract class LantavoClientJobHistoryViewModelBase : LantavoClientJobQueueViewModelBase
    {
        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoClientJobHistoryViewModelBase(ILantavoConnectionController connectionController, ILantavoJobQueuesController jobQueuesController, ILantavoSettingController settingController, ILantavoJobItemsController jobItemsController, ILantavoTargetController targetController, ILantavoScannerController scannerController, ILantavoFeatureManager featureManager, ILantavoAuthenticationProvider authenticationProvider)
            : base(connectionController, jobQueuesController, settingController, jobItemsController, targetController, scannerController, featureManager, authenticationProvider)
        {
        }
    

        /// <summary>
        /// Selects the finished jobs of the job queues controller.
        /// </summary>
        protected override ObservableCollection<LantavoJobItemSubset> SelectJobs(ILantavoJobQueuesController jobQueuesController)
        {
            return jobQueuesController?.FinishedJobs;
        }
    }
}

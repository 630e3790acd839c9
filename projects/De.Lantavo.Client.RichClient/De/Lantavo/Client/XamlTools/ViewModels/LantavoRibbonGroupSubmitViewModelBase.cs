using System;
using De.DorraRo;
using GalaSoft.MvvmLight.Command;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the submit ribbon group: submits the active job.
    /// </summary>
    public abstract class LantavoRibbonGroupSubmitViewModelBase : LantavoJobAwareViewModelBase
    {
        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoRibbonGroupSubmitViewModelBase(ILantavoConnectionController connectionController, ILantavoJobItemsController jobItemsController, ILantavoAuthenticationProvider authenticationProvider, ILantavoSettingController settingController, ILantavoJobQueuesController jobQueuesController, ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController)
            : base(jobItemsController)
        {
            this.ConnectionController = connectionController;
            this.AuthenticationProvider = authenticationProvider;
            this.SettingController = settingController;
            this.JobQueuesController = jobQueuesController;
            this.ClientSettingController = clientSettingController;
            this.SubmitJobCommand = new RelayCommand(() => this.SubmitJob(LantavoSubmissionMode.PrintPreferActive), () => this.CurrentJobInfo != null && this.CurrentJobInfo.IsSubmittable);
        }

        /// <summary>
        /// Gets the connection controller.
        /// </summary>
        public ILantavoConnectionController ConnectionController { get; private set; }

        /// <summary>
        /// Gets the authentication provider.
        /// </summary>
        public ILantavoAuthenticationProvider AuthenticationProvider { get; private set; }

        /// <summary>
        /// Gets the setting controller.
        /// </summary>
        public ILantavoSettingController SettingController { get; private set; }

        /// <summary>
        /// Gets the job queues controller.
        /// </summary>
        public ILantavoJobQueuesController JobQueuesController { get; private set; }

        /// <summary>
        /// Gets the client setting controller.
        /// </summary>
        public ILantavoClientSettingController<LantavoWpfClientSettingBase> ClientSettingController { get; private set; }
    

        /// <summary>
        /// Gets the command that validates and submits the current job.
        /// </summary>
        public RelayCommand SubmitJobCommand { get; private set; }

        /// <summary>
        /// Submits the current job in the given mode once its validation agrees; returns whether it was submitted.
        /// </summary>
        public bool SubmitJob(LantavoSubmissionMode submissionMode)
        {
            if (this.JobValidation() != true)
            {
                return false;
            }

            var authentication = this.AuthenticationProvider?.Authentication;
            return this.JobItemsController.SubmitJobItem(this.JobKey, submissionMode, authentication?.AuthenticationToken ?? Guid.Empty);
        }

        /// <summary>
        /// Validates the current job before it is submitted: true submits it.
        /// </summary>
        protected virtual bool? JobValidation()
        {
            return this.SelectedJobIsOk();
        }

        /// <summary>
        /// Called when the current job's need of a validation changed.
        /// </summary>
        protected virtual void HandleRequiresValidationChanged()
        {
        }

        /// <summary>
        /// Gets whether the current job can be submitted as it is.
        /// </summary>
        protected bool SelectedJobIsOk()
        {
            return this.CurrentJobInfo != null && this.CurrentJobInfo.IsSubmittable;
        }

        /// <summary>
        /// Gets whether the current job has something that keeps it from being submitted.
        /// </summary>
        protected bool SelectedJobContainsErrorsOrWarnings()
        {
            return !this.SelectedJobIsOk();
        }

        /// <summary>
        /// Follows the current job's submittability and validation need.
        /// </summary>
        protected override void RegisterJobInfo(ILantavoClientJobInfoReadOnly jobInfo)
        {
            base.RegisterJobInfo(jobInfo);
            jobInfo.PropertyChanged += this.JobInfo_PropertyChanged;
            this.SubmitJobCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Stops following the job info.
        /// </summary>
        protected override void UnregisterJobInfo(ILantavoClientJobInfoReadOnly jobInfo)
        {
            base.UnregisterJobInfo(jobInfo);
            jobInfo.PropertyChanged -= this.JobInfo_PropertyChanged;
            this.SubmitJobCommand.RaiseCanExecuteChanged();
        }

        private void JobInfo_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "IsSubmittable":
                        this.SubmitJobCommand.RaiseCanExecuteChanged();
                        break;
                    case "RequiresValidation":
                        this.HandleRequiresValidationChanged();
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
    }
}

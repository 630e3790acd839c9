using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the job creator view models: one job of the job items controller that files are added to, whose items
    /// the user selects, and that is submitted or reset.
    /// </summary>
    public abstract class LantavoJobCreatorViewModelBase : LantavoJobAwareViewModelBase, ILantavoDirtyIssuesProvider
    {
        private LantavoJobTypes jobType;
        private bool isResetJobEnabled;

        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoJobCreatorViewModelBase(ILantavoJobItemsController jobItemsController, ILantavoProviders providers)
            : base(jobItemsController)
        {
            this.Providers = providers;
            this.SelectedItemsHolder = LantavoSelectedItemsHolder.Current;
            this.SelectedItemsHolder.SelectedItemsChanged += this.SelectedItemsHolder_SelectedItemsChanged;
        }

        /// <summary>
        /// Gets the program's providers.
        /// </summary>
        public ILantavoProviders Providers { get; private set; }

        /// <summary>
        /// Gets the holder of the selected job items.
        /// </summary>
        public LantavoSelectedItemsHolder SelectedItemsHolder { get; private set; }

        /// <summary>
        /// Gets the selected job items.
        /// </summary>
        public ObservableCollection<object> SelectedItems
        {
            get { return this.SelectedItemsHolder.SelectedItems; }
        }

        /// <summary>
        /// Gets or sets the type of the jobs the view model creates.
        /// </summary>
        public LantavoJobTypes JobType
        {
            get
            {
                return this.jobType;
            }

            set
            {
                this.Set(nameof(this.JobType), ref this.jobType, value);
            }
        }

        /// <summary>
        /// Gets or sets the name of the view whose enhanced preview the view model drives.
        /// </summary>
        public string ShowEnhancedPreviewSpecifier { get; set; }

        /// <summary>
        /// Gets or sets whether the job can be reset.
        /// </summary>
        public bool IsResetJobEnabled
        {
            get
            {
                return this.isResetJobEnabled;
            }

            set
            {
                this.Set(nameof(this.IsResetJobEnabled), ref this.isResetJobEnabled, value);
            }
        }

        /// <summary>
        /// Gets the header of the list of unsaved changes.
        /// </summary>
        public virtual string GetDirtyIssuesHeader()
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets the unsaved changes: the job's files when the job has some.
        /// </summary>
        public virtual Collection<string> GetDirtyIssues()
        {
            var issues = new Collection<string>();
            if (this.CurrentJobItem != null && this.CurrentJobItem.JobFiles != null)
            {
                foreach (var jobFile in this.CurrentJobItem.JobFiles)
                {
                    issues.Add(jobFile.OriginalFileName);
                }
            }

            return issues;
        }

        /// <summary>
        /// Forgets the unsaved changes by resetting the job.
        /// </summary>
        public virtual void ResetDirtyIssues()
        {
            this.ResetJob();
        }

        /// <summary>
        /// Submits the current job in the given mode.
        /// </summary>
        public bool SubmitJob(LantavoSubmissionMode submissionMode, Guid authenticationToken)
        {
            var submitted = this.JobItemsController.SubmitJobItem(this.JobKey, submissionMode, authenticationToken);
            if (submitted)
            {
                this.DoWorkAfterJobSubmission();
            }

            return submitted;
        }

        /// <summary>
        /// Sets <see cref="LantavoControlViewModel.IsActive"/> from the visible views.
        /// </summary>
        protected virtual void UpdateIsActive()
        {
        }

        /// <summary>
        /// Sets <see cref="IsResetJobEnabled"/>: the job can be reset when it has files.
        /// </summary>
        protected virtual void UpdateResetJobEnabled()
        {
            this.IsResetJobEnabled = this.CurrentJobItem != null && this.CurrentJobItem.JobFiles != null && this.CurrentJobItem.JobFiles.Count > 0;
        }

        /// <summary>
        /// Called after the selection has changed.
        /// </summary>
        protected virtual void DoWorkAfterSelectedItemsChanged()
        {
        }

        /// <summary>
        /// Called after the job was submitted.
        /// </summary>
        protected virtual void DoWorkAfterJobSubmission()
        {
        }

        /// <summary>
        /// Called when the job has become submittable.
        /// </summary>
        protected virtual Task HandleJobIsSubmittable()
        {
            return Task.FromResult(0);
        }

        /// <summary>
        /// Resets the job: the job items controller starts it anew from the default template.
        /// </summary>
        protected virtual void ResetJob(bool resetToDefault = false)
        {
            this.JobItemsController.ResetJobItem(this.JobKey, this.JobType, null);
            this.DoResetJob();
        }

        /// <summary>
        /// Called after the job was reset.
        /// </summary>
        protected virtual void DoResetJob()
        {
            this.UpdateResetJobEnabled();
        }

        /// <summary>
        /// Updates the reset state when the job item changed.
        /// </summary>
        protected override void HandleJobItemChanged()
        {
            base.HandleJobItemChanged();
            this.UpdateResetJobEnabled();
        }

        private void SelectedItemsHolder_SelectedItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (this.IsActive)
                {
                    this.DoWorkAfterSelectedItemsChanged();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
    }
}

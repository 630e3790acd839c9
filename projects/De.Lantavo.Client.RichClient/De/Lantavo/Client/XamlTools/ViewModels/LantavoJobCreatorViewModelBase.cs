using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using GalaSoft.MvvmLight.Command;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the job creator view models: one job of the job items controller that files are added to, whose items
    /// the user selects, and that is submitted or reset.
    /// </summary>
    public abstract class LantavoJobCreatorViewModelBase : LantavoJobAwareViewModelBase, ILantavoDirtyIssuesProvider
    {
        private LantavoJobTypes jobType;
        private bool resetJobEnabled;
        private bool isFeatureEnabled = true;

        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoJobCreatorViewModelBase(ILantavoJobItemsController jobItemsController, ILantavoProviders providers)
            : base(jobItemsController)
        {
            this.Providers = providers;
            this.SelectedItemsHolder = LantavoSelectedItemsHolder.Current;
            this.SelectedItemsHolder.SelectedItemsChanged += this.SelectedItemsHolder_SelectedItemsChanged;
            this.ResetJobCommand = new RelayCommand(() => this.DoResetJob(), () => this.ResetJobEnabled);
        }

        /// <summary>
        /// Gets the lock that guards changes of <see cref="SelectedItems"/>.
        /// </summary>
        public object SelectedItemsLock { get; } = new object();

        /// <summary>
        /// Gets the command that resets the job.
        /// </summary>
        public RelayCommand ResetJobCommand { get; private set; }

        /// <summary>
        /// Gets or sets whether the user may use the view's feature (add files and create jobs).
        /// </summary>
        public bool IsFeatureEnabled
        {
            get
            {
                return this.isFeatureEnabled;
            }

            set
            {
                this.Set(nameof(this.IsFeatureEnabled), ref this.isFeatureEnabled, value);
            }
        }

        /// <summary>
        /// Gets the file of the job's working template: the settings new files of the job get (e.g. the scan setting).
        /// </summary>
        public LantavoJobFile WorkingFileTemplate
        {
            get { return this.CurrentJobInfo?.WorkingTemplate?.JobFiles?.FirstOrDefault(); }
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
        public LantavoObservableCollection<ILantavoJobCreationListItem> SelectedItems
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
        public bool ResetJobEnabled
        {
            get
            {
                return this.resetJobEnabled;
            }

            set
            {
                if (this.Set(nameof(this.ResetJobEnabled), ref this.resetJobEnabled, value))
                {
                    this.ResetJobCommand.RaiseCanExecuteChanged();
                }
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
        /// Sets <see cref="ResetJobEnabled"/>: the job can be reset when it has files.
        /// </summary>
        protected virtual void UpdateResetJobEnabled()
        {
            this.ResetJobEnabled = this.CurrentJobItem != null && this.CurrentJobItem.JobFiles != null && this.CurrentJobItem.JobFiles.Count > 0;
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
            this.UpdateResetJobEnabled();
        }

        /// <summary>
        /// Resets the job on the reset command (a view model may ask the user first).
        /// </summary>
        protected virtual void DoResetJob()
        {
            this.ResetJob();
        }

        /// <summary>
        /// Follows the job info's working template.
        /// </summary>
        protected override void RegisterJobInfo(ILantavoClientJobInfoReadOnly jobInfo)
        {
            base.RegisterJobInfo(jobInfo);
            jobInfo.PropertyChanged += this.JobInfo_PropertyChanged;
            this.RaisePropertyChanged(nameof(this.WorkingFileTemplate));
        }

        /// <summary>
        /// Stops following the job info's working template.
        /// </summary>
        protected override void UnregisterJobInfo(ILantavoClientJobInfoReadOnly jobInfo)
        {
            base.UnregisterJobInfo(jobInfo);
            jobInfo.PropertyChanged -= this.JobInfo_PropertyChanged;
            this.RaisePropertyChanged(nameof(this.WorkingFileTemplate));
        }

        /// <summary>
        /// Updates the reset state when the job item changed.
        /// </summary>
        protected override void HandleJobItemChanged()
        {
            base.HandleJobItemChanged();
            this.UpdateResetJobEnabled();
        }

        private void JobInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ILantavoClientJobInfoReadOnly.WorkingTemplate))
            {
                this.RaisePropertyChanged(nameof(this.WorkingFileTemplate));
            }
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

using System;
using System.ComponentModel;
using System.Linq;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the view models that work on one job of the job items controller (the current job): they follow its
    /// job item and job info as the controller changes them.
    /// </summary>
    public abstract class LantavoJobAwareViewModelBase : LantavoControlViewModel
    {
        private Guid jobKey;
        private ILantavoClientJobInfoReadOnly currentJobInfo;

        /// <summary>
        /// Initializes the view model with the job items controller.
        /// </summary>
        protected LantavoJobAwareViewModelBase(ILantavoJobItemsController jobItemsController)
        {
            this.JobItemsController = jobItemsController;
            if (jobItemsController != null)
            {
                jobItemsController.JobItemChanged += this.JobItemsController_JobItemChanged;
                jobItemsController.JobInfoChanged += this.JobItemsController_JobInfoChanged;
            }
        }

        /// <summary>
        /// Gets the job items controller.
        /// </summary>
        public ILantavoJobItemsController JobItemsController { get; private set; }

        /// <summary>
        /// Gets or sets the key of the current job.
        /// </summary>
        public Guid JobKey
        {
            get
            {
                return this.jobKey;
            }

            set
            {
                if (this.jobKey != value)
                {
                    this.jobKey = value;
                    this.RaisePropertyChanged(nameof(this.JobKey));
                    this.SetCurrentJobItem(this.JobItemsController?.GetJobItemOrNullByKey(value));
                    this.SetCurrentJobInfo(this.JobItemsController?.GetJobInfoOrNullByKey(value));
                }
            }
        }

        /// <summary>
        /// Gets the job item of the current job, or null.
        /// </summary>
        public LantavoJobItem CurrentJobItem { get; private set; }

        /// <summary>
        /// Gets or sets (derived view models that follow several jobs) the job info of the current job, or null.
        /// </summary>
        public ILantavoClientJobInfoReadOnly CurrentJobInfo
        {
            get
            {
                return this.currentJobInfo;
            }

            protected set
            {
                this.SetCurrentJobInfo(value);
            }
        }

        /// <summary>
        /// Gets the file of the current job's working template, whose scan setting the next scans take, or null.
        /// </summary>
        public LantavoJobFile WorkingFileTemplate
        {
            get { return this.currentJobInfo?.WorkingTemplate?.JobFiles.FirstOrDefault(); }
        }

        /// <summary>
        /// Stops following the controller.
        /// </summary>
        public override void Cleanup()
        {
            if (this.JobItemsController != null)
            {
                this.JobItemsController.JobItemChanged -= this.JobItemsController_JobItemChanged;
                this.JobItemsController.JobInfoChanged -= this.JobItemsController_JobInfoChanged;
            }

            this.SetCurrentJobItem(null);
            this.SetCurrentJobInfo(null);
            base.Cleanup();
        }

        /// <summary>
        /// Called when a job item becomes the current one.
        /// </summary>
        protected virtual void RegisterJobItem(LantavoJobItem jobItem)
        {
        }

        /// <summary>
        /// Called when a job item stops being the current one.
        /// </summary>
        protected virtual void UnregisterJobItem(LantavoJobItem jobItem)
        {
        }

        /// <summary>
        /// Called after the current job item has changed.
        /// </summary>
        protected virtual void HandleJobItemChanged()
        {
        }

        /// <summary>
        /// Called when a job info becomes the current one.
        /// </summary>
        protected virtual void RegisterJobInfo(ILantavoClientJobInfoReadOnly jobInfo)
        {
        }

        /// <summary>
        /// Called when a job info stops being the current one.
        /// </summary>
        protected virtual void UnregisterJobInfo(ILantavoClientJobInfoReadOnly jobInfo)
        {
        }

        /// <summary>
        /// Called after the current job info has changed.
        /// </summary>
        protected virtual void HandleJobInfoChanged()
        {
        }

        /// <summary>
        /// Called after the current job info has changed, with the change; calls <see cref="HandleJobInfoChanged()"/>.
        /// </summary>
        protected virtual void HandleJobInfoChanged(LantavoJobInfoChangedAction action, Guid jobKey, ILantavoClientJobInfoReadOnly newJobInfo)
        {
            this.HandleJobInfoChanged();
        }

        private void SetCurrentJobItem(LantavoJobItem jobItem)
        {
            if (!ReferenceEquals(this.CurrentJobItem, jobItem))
            {
                if (this.CurrentJobItem != null)
                {
                    this.UnregisterJobItem(this.CurrentJobItem);
                }

                this.CurrentJobItem = jobItem;
                if (jobItem != null)
                {
                    this.RegisterJobItem(jobItem);
                }

                this.RaisePropertyChanged(nameof(this.CurrentJobItem));
            }
        }

        private void SetCurrentJobInfo(ILantavoClientJobInfoReadOnly jobInfo)
        {
            if (!ReferenceEquals(this.currentJobInfo, jobInfo))
            {
                if (this.currentJobInfo != null)
                {
                    this.currentJobInfo.PropertyChanged -= this.CurrentJobInfo_PropertyChanged;
                    this.UnregisterJobInfo(this.currentJobInfo);
                }

                this.currentJobInfo = jobInfo;
                if (jobInfo != null)
                {
                    jobInfo.PropertyChanged += this.CurrentJobInfo_PropertyChanged;
                    this.RegisterJobInfo(jobInfo);
                }

                this.RaisePropertyChanged(nameof(this.CurrentJobInfo));
                this.RaisePropertyChanged(nameof(this.WorkingFileTemplate));
            }
        }

        private void CurrentJobInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ILantavoClientJobInfoReadOnly.WorkingTemplate) || string.IsNullOrEmpty(e.PropertyName))
            {
                this.RaisePropertyChanged(nameof(this.WorkingFileTemplate));
            }
        }

        private void JobItemsController_JobItemChanged(object sender, LantavoJobItemChangedEventArgs e)
        {
            try
            {
                if (e.JobKey == this.jobKey)
                {
                    this.SetCurrentJobItem(this.JobItemsController.GetJobItemOrNullByKey(e.JobKey));
                    this.HandleJobItemChanged();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobItemsController_JobInfoChanged(object sender, LantavoJobInfoChangedEventArgs e)
        {
            try
            {
                if (e.JobKey == this.jobKey)
                {
                    // The controller's job, not the event's: a handler before this one (the print tab's) may have started the
                    // next job under the key of the job removed, and that job's events came before this removal's.
                    this.SetCurrentJobInfo(this.JobItemsController.GetJobInfoOrNullByKey(e.JobKey));
                    this.HandleJobInfoChanged(e.Action, e.JobKey, e.JobInfo);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
    }
}

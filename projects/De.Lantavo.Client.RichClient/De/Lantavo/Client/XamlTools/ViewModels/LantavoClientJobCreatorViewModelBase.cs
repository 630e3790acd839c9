using System;
using System.Linq;
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.Common.Views;
using GalaSoft.MvvmLight.Command;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the print job creator: the user picks files, they are added to the print job, and the job is submitted.
    /// </summary>
    public abstract class LantavoClientJobCreatorViewModelBase : LantavoJobCreatorViewModelBase
    {
        /// <summary>
        /// Initializes the view model with the controllers it works with and starts its print job (now when the client is
        /// logged on, else at the log-on).
        /// </summary>
        protected LantavoClientJobCreatorViewModelBase(ILantavoConnectionController connectionController, ILantavoUserAccountingController userAccountingController, ILantavoJobItemsController jobItemsController, ILantavoTargetController targetController, ILantavoFilePickerWindowProvider filePickerWindowProvider, ILantavoSettingController settingController, ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController, ILantavoFeatureManager featureManager, ILantavoProviders providers)
            : base(jobItemsController, providers)
        {
            this.ConnectionController = connectionController;
            this.UserAccountingController = userAccountingController;
            this.TargetController = targetController;
            this.FilePickerWindowProvider = filePickerWindowProvider;
            this.SettingController = settingController;
            this.ClientSettingController = clientSettingController;
            this.FeatureManager = featureManager;
            this.JobType = LantavoJobTypes.Print;
            this.JobKey = Guid.NewGuid();
            this.AddFilesCommand = new RelayCommand(this.AddFiles, () => this.CurrentJobItem != null);
            this.SubmitJobCommand = new RelayCommand(() => this.SubmitJob(LantavoSubmissionMode.PrintPreferActive, this.UserAccountingController?.Authentication?.AuthenticationToken ?? Guid.Empty), () => this.CurrentJobItem != null);
            if (connectionController != null)
            {
                connectionController.PropertyChanged += this.ConnectionController_PropertyChanged;
                if (connectionController.IsLoggedOn)
                {
                    this.ConstructJob();
                }
            }
        }

        /// <summary>Gets the connection controller.</summary>
        public ILantavoConnectionController ConnectionController { get; private set; }

        /// <summary>Gets the user accounting controller.</summary>
        public ILantavoUserAccountingController UserAccountingController { get; private set; }

        /// <summary>Gets the target controller.</summary>
        public ILantavoTargetController TargetController { get; private set; }

        /// <summary>Gets the provider of the file picker window.</summary>
        public ILantavoFilePickerWindowProvider FilePickerWindowProvider { get; private set; }

        /// <summary>Gets the setting controller.</summary>
        public ILantavoSettingController SettingController { get; private set; }

        /// <summary>Gets the client setting controller.</summary>
        public ILantavoClientSettingController<LantavoWpfClientSettingBase> ClientSettingController { get; private set; }

        /// <summary>Gets the feature manager.</summary>
        public ILantavoFeatureManager FeatureManager { get; private set; }

        /// <summary>Gets the command that adds the files the user picks to the print job.</summary>
        public RelayCommand AddFilesCommand { get; private set; }

        /// <summary>Gets the command that submits the print job.</summary>
        public RelayCommand SubmitJobCommand { get; private set; }

        /// <summary>
        /// Requests the print job from the server once the connection stands.
        /// </summary>
        public void ConstructJob()
        {
            this.JobItemsController.ConstructNewJobItem(this.JobKey, this.JobType, false, false);
        }

        /// <summary>
        /// Gets the area the selection stands for: the selected area, or the first area of the selected page or file, as allowed.
        /// </summary>
        protected LantavoJobArea DetermineSelectedJobArea(bool allowJobArea, bool allowJobFile, bool allowJobPage)
        {
            var selectedItem = this.SelectedItems?.FirstOrDefault();
            var jobArea = selectedItem as LantavoJobArea;
            if (jobArea != null)
            {
                return allowJobArea ? jobArea : null;
            }

            var jobPage = selectedItem as LantavoJobPage;
            if (jobPage != null)
            {
                return allowJobPage ? jobPage.JobAreas.FirstOrDefault() : null;
            }

            var jobFile = selectedItem as LantavoJobFile;
            return jobFile != null && allowJobFile ? jobFile.JobPages.SelectMany(x => x.JobAreas).FirstOrDefault() : null;
        }

        /// <summary>
        /// Starts the next print job once the job was removed, as a submission (by either print button) removes it.
        /// </summary>
        protected override void HandleJobInfoChanged(LantavoJobInfoChangedAction action, Guid jobKey, ILantavoClientJobInfoReadOnly newJobInfo)
        {
            base.HandleJobInfoChanged(action, jobKey, newJobInfo);
            if (action == LantavoJobInfoChangedAction.Remove && this.ConnectionController != null && this.ConnectionController.IsLoggedOn)
            {
                this.ConstructJob();
            }
        }

        /// <summary>
        /// Sets the command states when the print job changed.
        /// </summary>
        protected override void HandleJobItemChanged()
        {
            base.HandleJobItemChanged();
            this.AddFilesCommand.RaiseCanExecuteChanged();
            this.SubmitJobCommand.RaiseCanExecuteChanged();
        }

        private void ConnectionController_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(ILantavoConnectionController.IsLoggedOn) && this.ConnectionController.IsLoggedOn && this.CurrentJobItem == null)
                {
                    this.ConstructJob();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void AddFiles()
        {
            try
            {
                var filePaths = this.FilePickerWindowProvider?.PickFiles();
                if (filePaths != null && filePaths.Any())
                {
                    var fileInfos = this.JobItemsController.CreateFileInfosFromFilePaths(filePaths);
                    this.JobItemsController.TriggerAddFilesToJobItemAsync(this.JobKey, this.JobType, fileInfos).WaitNot("AddFiles");
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
    }
}

using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the template ribbon group: applies, creates and deletes job templates.
    /// </summary>
    public abstract class LantavoRibbonGroupTemplateViewModelBase : LantavoJobAwareViewModelBase
    {
        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoRibbonGroupTemplateViewModelBase(ILantavoJobItemsController jobItemsController, ILantavoJobTemplateSubsetProvider jobTemplateSubsetProvider, ILantavoAuthenticationProvider authenticationProvider, ILantavoFeatureManager featureManager, ILantavoProviders providers)
            : base(jobItemsController)
        {
            this.JobTemplateSubsetProvider = jobTemplateSubsetProvider;
            this.AuthenticationProvider = authenticationProvider;
            this.FeatureManager = featureManager;
            this.Providers = providers;
            this.ApplyTemplateCommand = new RelayCommand<LantavoJobTemplateSubset>(x => this.JobItemsController.ApplyTemplate(this.JobKey, x.Id, true, true), x => x != null && this.CurrentJobItem != null);
            this.CreateTemplateCommand = new RelayCommand<string>(this.CreateTemplate, x => !string.IsNullOrEmpty(x) && this.CurrentJobItem != null);
            this.DeleteTemplateCommand = new RelayCommand<LantavoJobTemplateSubset>(x => this.JobItemsController.DeleteTemplate(x.Id), x => x != null);
        }

        /// <summary>
        /// Gets the job template subset provider.
        /// </summary>
        public ILantavoJobTemplateSubsetProvider JobTemplateSubsetProvider { get; private set; }

        /// <summary>
        /// Gets the authentication provider.
        /// </summary>
        public ILantavoAuthenticationProvider AuthenticationProvider { get; private set; }

        /// <summary>
        /// Gets the feature manager.
        /// </summary>
        public ILantavoFeatureManager FeatureManager { get; private set; }

        /// <summary>
        /// Gets the providers.
        /// </summary>
        public ILantavoProviders Providers { get; private set; }
    

        /// <summary>
        /// Gets the templates the user may apply.
        /// </summary>
        public ObservableCollection<LantavoJobTemplateSubset> JobTemplateSubsets
        {
            get { return this.JobTemplateSubsetProvider?.JobTemplateSubsets; }
        }

        /// <summary>
        /// Gets the command that applies a template to the current job (its pages and its working template).
        /// </summary>
        public RelayCommand<LantavoJobTemplateSubset> ApplyTemplateCommand { get; private set; }

        /// <summary>
        /// Gets the command that creates a template with the given name from the current job (its first page's settings).
        /// </summary>
        public RelayCommand<string> CreateTemplateCommand { get; private set; }

        /// <summary>
        /// Gets the command that deletes a template.
        /// </summary>
        public RelayCommand<LantavoJobTemplateSubset> DeleteTemplateCommand { get; private set; }

        /// <summary>
        /// Sets the command states when the current job changed.
        /// </summary>
        protected override void HandleJobItemChanged()
        {
            base.HandleJobItemChanged();
            this.ApplyTemplateCommand.RaiseCanExecuteChanged();
            this.CreateTemplateCommand.RaiseCanExecuteChanged();
        }

        private void CreateTemplate(string displayName)
        {
            var user = this.AuthenticationProvider?.Authentication?.User;
            var referencePage = this.CurrentJobItem?.JobFiles.FirstOrDefault()?.JobPages.FirstOrDefault();
            this.JobItemsController.CreateTemplateFromJob(this.JobKey, displayName, referencePage, user?.Sid, false);
        }
    }
}

using System;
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
    }
}

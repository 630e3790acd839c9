using System;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the job creator view models: one job of the job items controller that files are added to and that is submitted.
    /// </summary>
    public abstract class LantavoJobCreatorViewModelBase : LantavoJobAwareViewModelBase
    {
        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoJobCreatorViewModelBase(ILantavoJobItemsController jobItemsController, ILantavoProviders providers)
            : base(jobItemsController)
        {
        }
    }
}

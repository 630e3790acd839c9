/*
 * Base for job creator view models that follow the shared static ImagePro UI view model. The
 * constructor subscribes to its PropertyChanged event and calls UpdateIsActive once. Later changes
 * to any of the four tab-visibility properties call it again, and Cleanup unsubscribes before
 * running the base cleanup.
 */
using System;
using System.ComponentModel;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.DorraRo;
using De.DorraRo.Model;
using D = System.Diagnostics.Debug;


namespace De.Lantavo.Client.RichClient.ViewModels
{
    public abstract class LantavoImageProJobCreatorViewModelBase : LantavoJobCreatorViewModelBase
    {
        protected LantavoImageProJobCreatorViewModelBase(ILantavoJobItemsController jobItemsController,
            ILantavoProviders providers)
            : base(jobItemsController, providers)
        {
            // The static view model keeps this instance reachable through the handler until
            // Cleanup removes it.
            LantavoViewModelLocator.ImageProUiViewModelStatic.PropertyChanged += ImageProUiViewModelStatic_PropertyChanged;

            // Sets the starting state, because no change event is raised for values that are
            // already set.
            UpdateIsActive();
        }



        private void ImageProUiViewModelStatic_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(LantavoImageProUiViewModel.IsPrintTabVisible):
                    case nameof(LantavoImageProUiViewModel.IsScanTabVisible):
                    case nameof(LantavoImageProUiViewModel.IsCopyTabVisible):
                    case nameof(LantavoImageProUiViewModel.IsRenameTabVisible):
                        UpdateIsActive();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are traced and not passed back to the code that raised the event.
                LantavoTracer.TraceException(ex);
            }
        }

        public override void Cleanup()
        {
            LantavoViewModelLocator.ImageProUiViewModelStatic.PropertyChanged -= ImageProUiViewModelStatic_PropertyChanged;

            base.Cleanup();
        }


    }
}

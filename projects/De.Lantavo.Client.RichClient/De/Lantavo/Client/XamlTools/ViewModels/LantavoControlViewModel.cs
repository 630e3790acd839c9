using System;
using GalaSoft.MvvmLight;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Root of the client's view models: property change notification and clean-up come from MvvmLight.
    /// </summary>
    public abstract class LantavoControlViewModel : ViewModelBase
    {
        private bool isActive = true;

        /// <summary>
        /// Gets or sets whether the view model's view is the one the user works with.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return this.isActive;
            }

            set
            {
                if (this.isActive != value)
                {
                    this.isActive = value;
                    this.RaisePropertyChanged(nameof(this.IsActive));
                }
            }
        }
    }
}

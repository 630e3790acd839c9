using System;
using De.DorraRo.Model;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// A feeder of the host printer with the size loaded in it and the medium chosen for it.
    /// </summary>
    public class LantavoHostPrinterFeederViewModel : LantavoControlViewModel
    {
        /// <summary>
        /// The <see cref="SelectedMediaInfoSubset"/> property's name.
        /// </summary>
        public const string SelectedMediaInfoSubsetPropertyName = "SelectedMediaInfoSubset";

        private LantavoMediaInfoSubset _selectedMediaInfoSubset;

        /// <summary>
        /// Initializes the view model for a feeder with a loaded media size.
        /// </summary>
        public LantavoHostPrinterFeederViewModel(LantavoFeeder feeder)
        {
            if (feeder?.LoadedMedia?.MediaSize == null) throw new ArgumentException("The feeder has no loaded media size.", nameof(feeder));
            this.Feeder = feeder;
            this.SelectedSize = feeder.LoadedMedia.MediaSize;
        }

        /// <summary>
        /// Gets the feeder.
        /// </summary>
        public LantavoFeeder Feeder { get; }

        /// <summary>
        /// Gets the size loaded in the feeder.
        /// </summary>
        public LantavoMediaSizeBidi SelectedSize { get; }

        /// <summary>
        /// Gets or sets the medium chosen for the feeder.
        /// </summary>
        public LantavoMediaInfoSubset SelectedMediaInfoSubset
        {
            get { return this._selectedMediaInfoSubset; }
            set
            {
                if (this._selectedMediaInfoSubset == value)
                {
                    return;
                }

                this._selectedMediaInfoSubset = value;
                this.RaisePropertyChanged(SelectedMediaInfoSubsetPropertyName);
            }
        }
    }
}

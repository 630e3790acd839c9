using System;
using System.Collections.Generic;
using System.ComponentModel;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the roll preview: shows how the job of the job creator is laid out on the roll of the selected feeder.
    /// </summary>
    public abstract class LantavoRollPreviewViewModelBase : LantavoControlViewModel
    {
        /// <summary>
        /// The <see cref="SelectedFeeder"/> property's name.
        /// </summary>
        public const string SelectedFeederPropertyName = "SelectedFeeder";

        /// <summary>
        /// The <see cref="RollPreviewObjects"/> property's name.
        /// </summary>
        public const string RollPreviewObjectsPropertyName = "RollPreviewObjects";

        private LantavoHostPrinterFeederViewModel _selectedFeeder;

        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoRollPreviewViewModelBase(ILantavoSettingController settingController)
            : base()
        {
            this.SettingController = settingController;
        }

        /// <summary>
        /// Gets the setting controller.
        /// </summary>
        public ILantavoSettingController SettingController { get; private set; }

        /// <summary>
        /// Gets the view model of the printer this client drives.
        /// </summary>
        public abstract LantavoHostPrinterViewModel HostPrinterViewModel { get; }

        /// <summary>
        /// Gets the job creator whose current job is previewed.
        /// </summary>
        public abstract LantavoClientJobCreatorViewModelBase JobCreatorViewModel { get; }

        /// <summary>
        /// Gets or sets the feeder whose roll is previewed; the preview is built again when it or its medium changes.
        /// </summary>
        public LantavoHostPrinterFeederViewModel SelectedFeeder
        {
            get { return this._selectedFeeder; }
            set
            {
                if (this._selectedFeeder == value)
                {
                    return;
                }

                if (this._selectedFeeder != null)
                {
                    this._selectedFeeder.PropertyChanged -= this.SelectedFeeder_PropertyChanged;
                }
                this._selectedFeeder = value;
                if (this._selectedFeeder != null)
                {
                    this._selectedFeeder.PropertyChanged += this.SelectedFeeder_PropertyChanged;
                }
                this.RaisePropertyChanged(SelectedFeederPropertyName);
                this.RefreshRollPreview();
            }
        }

        /// <summary>
        /// Gets the preview objects, one sequence per print task; null when there is nothing to show.
        /// </summary>
        public IEnumerable<IEnumerable<LantavoRollPreviewObject>> RollPreviewObjects { get; private set; }

        /// <summary>
        /// Builds the preview again.
        /// </summary>
        public void RefreshRollPreview()
        {
            try
            {
                this.RollPreviewObjects = this.DetermineRollPreviewObjects();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
                this.RollPreviewObjects = null;
            }
            this.RaisePropertyChanged(RollPreviewObjectsPropertyName);
        }

        /// <summary>
        /// Builds the preview objects of the current job on the selected feeder.
        /// </summary>
        protected abstract IEnumerable<IEnumerable<LantavoRollPreviewObject>> DetermineRollPreviewObjects();

        /// <summary>
        /// True when the area asks for the feeder type and for the size (or for no size) and, if a medium is given, for that medium.
        /// </summary>
        protected static bool IsRequested(LantavoJobArea jobArea, LantavoMediaIdentifier mediaIdentifier, int mediaSizeId, LantavoFeederType feederType)
        {
            return jobArea.RequestedFeederType == feederType
                   && (jobArea.RequestedFeederMediaSizeId == -1 || jobArea.RequestedFeederMediaSizeId == mediaSizeId)
                   && (mediaIdentifier == null || mediaIdentifier.IsSameMedia(jobArea.MediaIdentifier));
        }

        private void SelectedFeeder_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.RefreshRollPreview();
        }

        /// <summary>
        /// Stops following the selected feeder.
        /// </summary>
        public override void Cleanup()
        {
            this.SelectedFeeder = null;
            base.Cleanup();
        }
    }
}

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Printer;
using Ninject;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// The printer this client drives (the host printer of the target controller) and its feeders with a loaded size.
    /// </summary>
    public class LantavoHostPrinterViewModel : LantavoControlViewModel
    {
        /// <summary>
        /// The <see cref="HostPrinter"/> property's name.
        /// </summary>
        public const string HostPrinterPropertyName = "HostPrinter";

        private readonly ILantavoTargetController _targetController;

        /// <summary>
        /// Initializes the view model with the target controller.
        /// </summary>
        [Inject]
        public LantavoHostPrinterViewModel(ILantavoTargetController targetController)
        {
            this._targetController = targetController ?? throw new ArgumentNullException(nameof(targetController));
            this.Feeders = new ObservableCollection<LantavoHostPrinterFeederViewModel>();
            this._targetController.PropertyChanged += this.TargetController_PropertyChanged;
            this.UpdateFeeders();
        }

        /// <summary>
        /// Gets the host printer; null while there is none.
        /// </summary>
        public LantavoInstalledPrinter HostPrinter
        {
            get { return this._targetController.HostPrinter; }
        }

        /// <summary>
        /// Gets the feeders of the host printer that have a size loaded.
        /// </summary>
        public ObservableCollection<LantavoHostPrinterFeederViewModel> Feeders { get; }

        private async void TargetController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == HostPrinterPropertyName)
                {
                    await LantavoDispatcherHelper.RunNormalPriorityAsync(this.UpdateFeeders);
                    this.RaisePropertyChanged(HostPrinterPropertyName);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void UpdateFeeders()
        {
            this.Feeders.Clear();
            var feeders = this.HostPrinter?.PrinterStateInfo?.Feeders;
            if (feeders != null)
            {
                foreach (var feeder in feeders.Where(x => x?.LoadedMedia?.MediaSize != null))
                {
                    this.Feeders.Add(new LantavoHostPrinterFeederViewModel(feeder));
                }
            }
        }

        /// <summary>
        /// Stops following the target controller.
        /// </summary>
        public override void Cleanup()
        {
            this._targetController.PropertyChanged -= this.TargetController_PropertyChanged;
            base.Cleanup();
        }
    }
}

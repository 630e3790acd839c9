/*
 * Exposes the scan controller's connection, document and hardware status as bindable properties
 * for a status display. The constructor sets defaults, then reads each value from the controller.
 * After that, the controller's PropertyChanged events are routed by name to update methods, which
 * hand the assignment to LantavoDispatcherHelper. ScannerInformation and ScannerStateInfo read
 * straight through to the controller, and a change to the state info is raised again here. Cleanup
 * detaches the controller handler.
 */
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModels;
using GalaSoft.MvvmLight.Command;
using Ninject;
using De.DorraRo;
using De.Lantavo.Scanner;
using System;
using System.ComponentModel;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    public class LantavoScannerStatusViewModel : LantavoControlViewModel
    {
        private ILantavoScanController _scanController;

        /// <summary>
        /// Read straight from the controller; this class raises no change event for it.
        /// </summary>
        public LantavoScannerInformation ScannerInformation
        {
            get { return _scanController.ScannerInformation; }
        }

        public const string ScannerHardwareStatusPropertyName = "ScannerHardwareStatus";
        private LantavoScannerHardwareStatus _scannerHardwareStatus;

        /// <summary>
        /// Setups the scanner hardware status.
        /// </summary>
        /// <value>
        /// The scanner hardware status.
        /// </value>
        public LantavoScannerHardwareStatus ScannerHardwareStatus
        {
            get { return _scannerHardwareStatus; }
            // Written only by UpdateScannerHardwareStatus; an unchanged value raises no event.
            private set
            {
                if (_scannerHardwareStatus == value)
                {
                    return;
                }

                _scannerHardwareStatus = value;
                RaisePropertyChanged(ScannerHardwareStatusPropertyName);
            }
        }

        public const string ScannerDocumentStatusPropertyName = "ScannerDocumentStatus";
        private LantavoScannerDocumentStatus _scannerDocumentStatus;

        /// <summary>
        /// Setups the scanner document status.
        /// </summary>
        /// <value>
        /// The scanner document status.
        /// </value>
        public LantavoScannerDocumentStatus ScannerDocumentStatus
        {
            get { return _scannerDocumentStatus; }
            private set
            {
                if (_scannerDocumentStatus == value)
                {
                    return;
                }

                _scannerDocumentStatus = value;
                RaisePropertyChanged(ScannerDocumentStatusPropertyName);
            }
        }

        public const string ScannerConnectionStatusPropertyName = "ScannerConnectionStatus";
        private ConnectionStatus _scannerConnectionStatus;

        /// <summary>
        /// Setups the scanner connection status.
        /// </summary>
        /// <value>
        /// The scanner connection status.
        /// </value>
        public ConnectionStatus ScannerConnectionStatus
        {
            get { return _scannerConnectionStatus; }
            private set
            {
                if (_scannerConnectionStatus == value)
                {
                    return;
                }

                _scannerConnectionStatus = value;
                RaisePropertyChanged(ScannerConnectionStatusPropertyName);
            }
        }

        public const string ScannerStateInfoPropertyName = "ScannerStateInfo";

        /// <summary>
        /// No local copy is kept, so its change event is forwarded from the controller in
        /// ScanController_PropertyChanged.
        /// </summary>
        public LantavoScannerStateInfo ScannerStateInfo
        {
            get { return _scanController.ScannerStateInfo; }
        }

        /// <summary>
        /// Initializes a new instance of the LantavoScannerStatusViewModel class.
        /// </summary>
        [InjectAttribute]
        public LantavoScannerStatusViewModel(ILantavoScanController scanController)
        {
            if (scanController == null)
            {
                throw new ArgumentNullException("scanController");
            }

            _scanController = scanController;
            _scanController.PropertyChanged += ScanController_PropertyChanged;

            // Defaults that hold until the update calls below assign the controller's values; a
            // controller value equal to its default raises no event.
            _scannerConnectionStatus = ConnectionStatus.Unconnected;
            _scannerDocumentStatus = LantavoScannerDocumentStatus.NoDocument;
            _scannerHardwareStatus = LantavoScannerHardwareStatus.Unknown;

            UpdateScannerConnectionStatus();
            UpdateScannerDocumentStatus();
            UpdateScannerHardwareStatus();
        }

        private void ScanController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // The connection status comes from the controller property
                // "ScanServiceConnectionStatus", whose name differs from this class's property
                // name. The other three branches rely on the controller using the same names as
                // this class's constants.
                if (e.PropertyName == "ScanServiceConnectionStatus")
                {
                    UpdateScannerConnectionStatus();
                }
                else if (e.PropertyName == ScannerDocumentStatusPropertyName)
                {
                    UpdateScannerDocumentStatus();
                }
                else if (e.PropertyName == ScannerHardwareStatusPropertyName)
                {
                    UpdateScannerHardwareStatus();
                }
                else if (e.PropertyName == ScannerStateInfoPropertyName)
                {
                    // Raising the event makes bindings read ScannerStateInfo from the controller
                    // again.
                    RaisePropertyChanged(ScannerStateInfoPropertyName);
                }
            }
            catch (Exception ex)
            {
                // Errors are traced and swallowed so they do not escape into the controller's
                // event raise.
                LantavoTracer.TraceException(ex);
            }
        }

        private void UpdateScannerConnectionStatus()
        {
            // The assignment goes through LantavoDispatcherHelper, and WaitNot is called on the
            // result with a label for that call; the other two update methods follow the same
            // pattern.
            LantavoDispatcherHelper.RunNormalPriorityAsync(
                () => ScannerConnectionStatus = _scanController.ScanServiceConnectionStatus)
                               .WaitNot("LantavoJobRelatedViewModelBase.UpdateScannerConnectionStatus");
        }

        private void UpdateScannerHardwareStatus()
        {
            LantavoDispatcherHelper.RunNormalPriorityAsync(
                () => ScannerHardwareStatus = _scanController.ScannerHardwareStatus)
                               .WaitNot("LantavoJobRelatedViewModelBase.UpdateScannerHardwareStatus");
        }

        private void UpdateScannerDocumentStatus()
        {
            LantavoDispatcherHelper.RunNormalPriorityAsync(
                () => ScannerDocumentStatus = _scanController.ScannerDocumentStatus)
                               .WaitNot("LantavoJobRelatedViewModelBase.UpdateScannerDocumentStatus");
        }

        /// <summary>
        /// Detaches the handler added in the constructor so the controller stops calling into this
        /// instance.
        /// </summary>
        public override void Cleanup()
        {
            _scanController.PropertyChanged -= ScanController_PropertyChanged;

            base.Cleanup();
        }
    }
}

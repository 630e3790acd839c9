using System;
using System.Collections.ObjectModel;
using De.DorraRo;
using GalaSoft.MvvmLight.Command;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the server connection view: logs on to the active connection setting and off.
    /// </summary>
    public abstract class LantavoServerConnectionViewModelBase<T> : LantavoControlViewModel
        where T : LantavoWpfClientSettingBase

    {
        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoServerConnectionViewModelBase(ILantavoClientSettingController<T> clientSettingController, ILantavoConnectionController connectionController)
            : base()
        {
            this.ClientSettingController = clientSettingController;
            this.ConnectionController = connectionController;
            this.LogOnCommand = new RelayCommand(() => this.ConnectionController.BeginLogOn(), () => this.SelectedConnectionSetting != null && !this.ConnectionController.IsLoggedOn);
            this.LogOffCommand = new RelayCommand(() => this.ConnectionController.BeginLogOff(), () => this.ConnectionController.IsLoggedOn);
            if (connectionController != null)
            {
                connectionController.PropertyChanged += this.ConnectionController_PropertyChanged;
            }
        }

        /// <summary>
        /// Gets the client setting controller.
        /// </summary>
        public ILantavoClientSettingController<T> ClientSettingController { get; private set; }

        /// <summary>
        /// Gets the connection controller.
        /// </summary>
        public ILantavoConnectionController ConnectionController { get; private set; }
    

        /// <summary>
        /// Gets the connection settings of the client setting.
        /// </summary>
        public ReadOnlyObservableCollection<ILantavoClientConnectionSettingReadOnly> ConnectionSettings
        {
            get { return this.ClientSettingController?.ClientSetting?.ConnectionSettings; }
        }

        /// <summary>
        /// Gets or sets the connection setting the client connects with; choosing another one logs off and on again.
        /// </summary>
        public ILantavoClientConnectionSettingReadOnly SelectedConnectionSetting
        {
            get
            {
                return this.ClientSettingController?.ClientSetting?.ActiveConnectionSetting;
            }

            set
            {
                var clientSetting = this.ClientSettingController?.ClientSetting;
                if (value != null && clientSetting != null && !ReferenceEquals(clientSetting.ActiveConnectionSetting, value))
                {
                    if (this.ConnectionController.IsLoggedOn)
                    {
                        this.ConnectionController.LogOff();
                    }

                    clientSetting.SetActiveConnectionSetting(value.DisplayName);
                    this.RaisePropertyChanged(nameof(this.SelectedConnectionSetting));
                    this.ConnectionController.BeginLogOn();
                }
            }
        }

        /// <summary>
        /// Gets whether the client is logged on to the server.
        /// </summary>
        public bool IsLoggedOn
        {
            get { return this.ConnectionController != null && this.ConnectionController.IsLoggedOn; }
        }

        /// <summary>
        /// Gets the command that logs on to the selected server.
        /// </summary>
        public RelayCommand LogOnCommand { get; private set; }

        /// <summary>
        /// Gets the command that logs off from the server.
        /// </summary>
        public RelayCommand LogOffCommand { get; private set; }

        /// <summary>
        /// Stops following the connection controller.
        /// </summary>
        public override void Cleanup()
        {
            if (this.ConnectionController != null)
            {
                this.ConnectionController.PropertyChanged -= this.ConnectionController_PropertyChanged;
            }

            base.Cleanup();
        }

        private void ConnectionController_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(ILantavoConnectionController.IsLoggedOn))
                {
                    this.RaisePropertyChanged(nameof(this.IsLoggedOn));
                    this.LogOnCommand.RaiseCanExecuteChanged();
                    this.LogOffCommand.RaiseCanExecuteChanged();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
    }
}

using System;
using De.DorraRo;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the main ribbon's view model: application menu, preset editors and import/export.
    /// </summary>
    public abstract class LantavoMainRibbonControlViewModelBase : LantavoControlViewModel
    {
        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoMainRibbonControlViewModelBase(ILantavoConnectionController connectionController, ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController, ILantavoTargetController targetController, ILantavoSettingController settingController, ILantavoFeatureManager featureManager, ILantavoImportExportPresetsProvider importExportPresetsProvider)
            : base()
        {
            this.ConnectionController = connectionController;
            this.ClientSettingController = clientSettingController;
            this.TargetController = targetController;
            this.SettingController = settingController;
            this.FeatureManager = featureManager;
            this.ImportExportPresetsProvider = importExportPresetsProvider;
            this.OpenPresetAdministrationCommand = new RelayCommand<Type>(x => Messenger.Default.Send(x, "OpenPresetAdministration"), this.CanOpenPresetAdministration);
            this.OpenNotificationAdministrationCommand = new RelayCommand<LantavoNotificationTypes>(x => Messenger.Default.Send(x, "OpenNotificationAdministration"), this.CanOpenNotificationAdministration);
            this.ImportPresetsCommand = new RelayCommand<string>(x => this.ImportExportPresetsProvider.ImportPresets(x, this.StampImagePath), x => !string.IsNullOrEmpty(x));
            this.ExportPresetsCommand = new RelayCommand<string>(x => this.ImportExportPresetsProvider.ExportPresets(x, this.StampImagePath), x => !string.IsNullOrEmpty(x));
        }

        /// <summary>
        /// Gets the connection controller.
        /// </summary>
        public ILantavoConnectionController ConnectionController { get; private set; }

        /// <summary>
        /// Gets the client setting controller.
        /// </summary>
        public ILantavoClientSettingController<LantavoWpfClientSettingBase> ClientSettingController { get; private set; }

        /// <summary>
        /// Gets the target controller.
        /// </summary>
        public ILantavoTargetController TargetController { get; private set; }

        /// <summary>
        /// Gets the setting controller.
        /// </summary>
        public ILantavoSettingController SettingController { get; private set; }

        /// <summary>
        /// Gets the feature manager.
        /// </summary>
        public ILantavoFeatureManager FeatureManager { get; private set; }

        /// <summary>
        /// Gets the import export presets provider.
        /// </summary>
        public ILantavoImportExportPresetsProvider ImportExportPresetsProvider { get; private set; }
    

        /// <summary>
        /// Gets or sets the folder of the stamp images, imported and exported with the presets.
        /// </summary>
        public string StampImagePath { get; set; }

        /// <summary>
        /// Gets the command that opens the editor of the presets of a type (sent to the window as "OpenPresetAdministration").
        /// </summary>
        public RelayCommand<Type> OpenPresetAdministrationCommand { get; private set; }

        /// <summary>
        /// Gets the command that opens the editor of the notifications of a type.
        /// </summary>
        public RelayCommand<LantavoNotificationTypes> OpenNotificationAdministrationCommand { get; private set; }

        /// <summary>
        /// Gets the command that imports the presets of a file.
        /// </summary>
        public RelayCommand<string> ImportPresetsCommand { get; private set; }

        /// <summary>
        /// Gets the command that exports the presets to a file.
        /// </summary>
        public RelayCommand<string> ExportPresetsCommand { get; private set; }

        /// <summary>
        /// Gets whether the editor of the presets of a type may open: the client is connected.
        /// </summary>
        protected virtual bool CanOpenPresetAdministration(Type listEntryType)
        {
            return listEntryType != null && this.ConnectionController != null && this.ConnectionController.IsLoggedOn;
        }

        /// <summary>
        /// Gets whether the editor of the notifications may open: the client is connected.
        /// </summary>
        protected virtual bool CanOpenNotificationAdministration(LantavoNotificationTypes notificationTypes)
        {
            return this.ConnectionController != null && this.ConnectionController.IsLoggedOn;
        }

        /// <summary>
        /// Updates whether the editors may open.
        /// </summary>
        protected void TriggerPresetEditorCommandExecuteChange()
        {
            this.OpenPresetAdministrationCommand.RaiseCanExecuteChanged();
            this.OpenNotificationAdministrationCommand.RaiseCanExecuteChanged();
        }
    }
}

using De.DalnoVel;
using De.DorraRo;
using De.DorraRo.Crypto;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.Common.Views;
using De.Lantavo.Client.RichClient.ViewModels;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.ScanService;
using System;
using System.Windows.Media.Imaging;
using Ninject;
using Ninject.Modules;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// Binds the services of the WPF client: the client setting, the communication context and the client library's
    /// controllers are singletons, as are the view models the views share through <see cref="LantavoViewModelLocator"/>.
    /// An offline server manager or a wake-on-LAN manager is used when one is bound.
    /// </summary>
    public sealed class LantavoRichClientNinjectModule : NinjectModule
    {
        private readonly LantavoImageProClientSetting _clientSetting;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoRichClientNinjectModule"/> class for the loaded client setting.
        /// </summary>
        public LantavoRichClientNinjectModule(LantavoImageProClientSetting clientSetting)
        {
            _clientSetting = clientSetting;
        }

        /// <summary>
        /// Loads the bindings.
        /// </summary>
        public override void Load()
        {
            Bind<LantavoImageProClientSetting>().ToConstant(_clientSetting);
            Bind<LantavoClientSettingController<LantavoImageProClientSetting>>().ToMethod(c => new LantavoClientSettingController<LantavoImageProClientSetting>(
                _clientSetting, c.Kernel.TryGet<ILantavoClientOfflineServerManager>())).InSingletonScope();
            Bind<ILantavoClientSettingController<LantavoImageProClientSetting>>().ToMethod(c => c.Kernel.Get<LantavoClientSettingController<LantavoImageProClientSetting>>());
            Bind<ILantavoClientSettingController<LantavoWpfClientSettingBase>>().ToMethod(c => c.Kernel.Get<LantavoClientSettingController<LantavoImageProClientSetting>>());
            Bind<ILantavoClientSettingController<IZendaZaSetting>>().ToMethod(c => c.Kernel.Get<LantavoClientSettingController<LantavoImageProClientSetting>>());

            Bind<ILantavoProviders>().To<LantavoProviders>().InSingletonScope();
            Bind<ILantavoCommunicationContext>().ToMethod(c => new LantavoCommunicationContext(
                c.Kernel.Get<ILantavoProviders>(), c.Kernel.TryGet<ILantavoClientOfflineServerManager>())).InSingletonScope();
            Bind<ILantavoChangesManager>().To<LantavoChangesManager>().InSingletonScope();
            Bind<ILantavoConnectionController>().ToMethod(c => new LantavoConnectionController<LantavoImageProClientSetting>(
                c.Kernel.Get<ILantavoCommunicationContext>(), c.Kernel.Get<ILantavoClientSettingController<LantavoImageProClientSetting>>(),
                c.Kernel.TryGet<ILantavoWakeOnLANManager>(), c.Kernel.Get<ILantavoChangesManager>())).InSingletonScope();
            Bind<ILantavoSettingController>().To<LantavoSettingController>().InSingletonScope();
            Bind<ILantavoTargetController>().To<LantavoTargetController>().InSingletonScope();
            Bind<ILantavoJobQueuesController>().To<LantavoJobQueuesController>().InSingletonScope();
            Bind<ILantavoMasterSecretEncryptionProvider>().To<LantavoMasterSecretClientController>().InSingletonScope();
            Bind<LantavoUserAccountingController>().ToSelf().InSingletonScope();
            Bind<ILantavoUserAccountingController>().ToMethod(c => c.Kernel.Get<LantavoUserAccountingController>());
            Bind<ILantavoAuthenticationProvider>().ToMethod(c => c.Kernel.Get<LantavoUserAccountingController>());
            Bind<ILantavoUserAccountingProvider>().ToMethod(c => c.Kernel.Get<LantavoUserAccountingController>());
            Bind<ILantavoFileSystemFactory>().To<LantavoFileSystemFactory>().InSingletonScope();
            Bind<ILantavoFileTransferController>().To<LantavoFileTransferController>().InSingletonScope();
            Bind<ILantavoMediaInfoController>().To<LantavoMediaInfoController>().InSingletonScope();
            Bind<ILantavoPageSizeController>().To<LantavoPageSizeController>().InSingletonScope();
            Bind<ILantavoListEntryController<LantavoPsPreset>>().To<LantavoPsPresetController>().InSingletonScope();
            Bind<LantavoLocalStampPresetController>().ToSelf().InSingletonScope();
            Bind<ILantavoStampPresetProvider>().ToMethod(c => c.Kernel.Get<LantavoLocalStampPresetController>());
            Bind<ILantavoListEntryController<LantavoStampPreset>>().ToMethod(c => c.Kernel.Get<LantavoLocalStampPresetController>());
            Bind<ILantavoListEntryController<LantavoFontEntry>>().To<LantavoFontPresetLocalController>().InSingletonScope();
            Bind<ILantavoListEntryController<LantavoImageEntry>>().To<LantavoLocalStampImageController>().InSingletonScope();
            Bind<ILantavoImportExportPresetsProvider>().ToMethod(c => new LantavoImportExportPresetsProvider(
                c.Kernel.Get<ILantavoPageSizeController>(),
                c.Kernel.TryGet<ILantavoListEntryController<LantavoPrintQualityPreset>>(),
                c.Kernel.TryGet<ILantavoListEntryController<LantavoStampPreset>>(),
                c.Kernel.TryGet<ILantavoListEntryController<LantavoScalingPlacementPreset>>(),
                c.Kernel.TryGet<ILantavoListEntryController<LantavoScanQualityPreset>>(),
                c.Kernel.TryGet<ILantavoListEntryController<LantavoHpglPreset>>(),
                c.Kernel.Get<ILantavoListEntryController<LantavoPsPreset>>(),
                c.Kernel.TryGet<ILantavoListEntryController<LantavoFoldingPreset>>(),
                c.Kernel.TryGet<ILantavoFileFormatOutputPresetController>(),
                c.Kernel.TryGet<ILantavoListEntryController<LantavoNotificationEntry>>(),
                c.Kernel.TryGet<ILantavoListEntryController<LantavoFontEntry>>(),
                c.Kernel.TryGet<ILantavoListEntryController<LantavoImageEntry>>(),
                c.Kernel.Get<ILantavoFileTransferController>(),
                c.Kernel.TryGet<ILantavoListEntryController<LantavoTechnicalLabelPreset>>())).InSingletonScope();

            Bind<ILantavoFeatureManager>().To<LantavoFeatureManager>().InSingletonScope();
            Bind<ILantavoFilePickerWindowProvider>().To<LantavoFilePickerWindowProvider>().InSingletonScope();
            Bind<ILantavoScannerListManager>().To<LantavoScannerListManager>().InSingletonScope();
            Bind<ILantavoScannerController>().To<LantavoScannerControllerLocal>().InSingletonScope();
            Bind<ILantavoScanService>().To<LantavoScanCoreLocal>().InSingletonScope();
            Bind<ILantavoScanController>().To<LantavoScanController>().InSingletonScope();
            Bind<ILantavoGraphicsCoreCommandManager>().To<LantavoGraphicsCoreCommandManager>().InSingletonScope();
            Bind<ILantavoFilterChainManager>().To<LantavoFilterChainManager>().InSingletonScope();
            Bind<ILantavoGraphicsEngineProvider>().ToMethod(c => new LantavoClientGraphicsEngineProvider(
                c.Kernel.Get<ILantavoGraphicsCoreCommandManager>(), c.Kernel.Get<ILantavoFileSystemFactory>(), c.Kernel.Get<ILantavoClientSettingController<IZendaZaSetting>>(),
                c.Kernel.Get<ILantavoSettingController>(), c.Kernel.TryGet<ILantavoColorProfileProvider>(), c.Kernel.Get<ILantavoProviders>(),
                c.Kernel.Get<ILantavoFilterChainManager>())).InSingletonScope();
            Bind<ILantavoGraphicsEngineController>().To<LantavoGraphicsEngineController>().InSingletonScope();
            Bind<ILantavoClientMediaIccManager>().To<LantavoClientMediaIccManager>().InSingletonScope();
            Bind<ILantavoScanAccountingController>().To<LantavoScanAccountingManager>().InSingletonScope();
            Bind<ILantavoClientScanJobManager>().To<LantavoClientScanJobManager>().InSingletonScope();
            // The job items of the client: scan jobs go to its local scan queue, print jobs to the server's; accounting kept per job type;
            // pages come with their file. A graphics engine controller or job transfer manager is used when one is bound.
            Bind<LantavoJobItemsScanLocalController>().ToMethod(c => new LantavoJobItemsScanLocalController(
                c.Kernel.Get<ILantavoCommunicationContext>(), c.Kernel.Get<ILantavoChangesManager>(), c.Kernel.Get<ILantavoConnectionController>(),
                c.Kernel.Get<ILantavoSettingController>(), c.Kernel.Get<ILantavoTargetController>(), c.Kernel.Get<ILantavoFileTransferController>(),
                c.Kernel.Get<ILantavoUserAccountingController>(), c.Kernel.Get<ILantavoMediaInfoController>(), c.Kernel.Get<ILantavoFileSystemFactory>(),
                c.Kernel.TryGet<ILantavoGraphicsEngineController>(), c.Kernel.TryGet<ILantavoJobTransferManager>(), c.Kernel.Get<ILantavoClientScanJobManager>(),
                c.Kernel.Get<ILantavoScanAccountingController>(), c.Kernel.Get<ILantavoAuthenticationProvider>(), false, LantavoAccountingStorageKey.JobType,
                c.Kernel.Get<ILantavoProviders>())).InSingletonScope();
            Bind<ILantavoJobItemsController>().ToMethod(c => c.Kernel.Get<LantavoJobItemsScanLocalController>());
            Bind<ILantavoJobTemplateSubsetProvider>().ToMethod(c => c.Kernel.Get<LantavoJobItemsScanLocalController>());
            // The client's previews: the manager serves the model's preview requests and takes the preview files the server sends.
            Bind<ILantavoPreviewProxy>().To<LantavoPreviewProxy>().InSingletonScope();
            Bind<LantavoClientPreviewManager>().ToMethod(c =>
            {
                var previewManager = new LantavoClientPreviewManager(c.Kernel.Get<ILantavoPreviewProxy>(), System.IO.Path.Combine(LantavoClientSetting.TempDirectoryPath, "Preview"),
                    c.Kernel.TryGet<ILantavoGraphicsEngineController>(), c.Kernel.Get<ILantavoJobItemsController>());
                c.Kernel.Get<ILantavoProviders>().PreviewProvider = previewManager;
                c.Kernel.Get<ILantavoFileTransferController>().RegisterDownloadAcceptor(LantavoInteractionCategory.ClientPreview, previewManager);
                return previewManager;
            }).InSingletonScope();
            Bind<ILantavoPreviewProvider>().ToMethod(c => c.Kernel.Get<LantavoClientPreviewManager>());

            Bind<LantavoImageProUiViewModel>().ToSelf().InSingletonScope();
            Bind<LantavoServerConnectionViewModel>().ToSelf().InSingletonScope();
            Bind<LantavoMainRibbonControlViewModel>().ToSelf().InSingletonScope();
            Bind<LantavoClientJobCreatorViewModel>().ToSelf().InSingletonScope();
            Bind<LantavoClientJobMonitorViewModel>().ToSelf().InSingletonScope();
            Bind<LantavoClientJobHistoryViewModel>().ToSelf().InSingletonScope();
            Bind<LantavoServerStatusViewModel>().ToSelf().InSingletonScope();
            Bind<LantavoStampsViewModel>().ToSelf().InSingletonScope();
            Bind<LantavoTemplateAdministrationViewModel>().ToSelf().InSingletonScope();
            Bind<LantavoHostPrinterViewModel>().ToSelf().InSingletonScope();
            Bind<LantavoRollPreviewViewModel>().ToSelf().InSingletonScope();
            Bind<LantavoFileFormatOutputPresetAdministrationViewModel>().ToSelf().InSingletonScope();
            Bind<ILantavoScanPreviewManager<BitmapSource>>().To<LantavoDotNetScanManager>().InSingletonScope();
            Bind<LantavoScanViewModel>().ToSelf().InSingletonScope();
            Bind<LantavoCopyViewModel>().ToSelf().InSingletonScope();
            Bind<LantavoClientFilesRenameCreatorViewModel>().ToSelf().InSingletonScope();

            // What the setting groups, status panes and preferences need: page sizes, file name macros, scale factors, the
            // presets the client library keeps; the groups that follow a job work on the print tab's job.
            Bind<ILantavoPageSizeProvider>().ToMethod(c => c.Kernel.Get<ILantavoPageSizeController>());
            Bind<ILantavoListEntryProvider<LantavoFilenameMacro>>().To<LantavoFilenameMacroManager>().InSingletonScope();
            Bind<ILantavoScaleFactorsProvider>().To<LantavoScaleFactorsProvider>().InSingletonScope();
            Bind<ILantavoFileFormatOutputPresetController>().To<LantavoFileFormatOutputPresetController>().InSingletonScope();
            Bind<LantavoScanQualityPresetController>().ToSelf().InSingletonScope();
            Bind<ILantavoScanQualityPresetProvider>().ToMethod(c => c.Kernel.Get<LantavoScanQualityPresetController>());
            Bind<ILantavoListEntryController<LantavoScanQualityPreset>>().ToMethod(c => c.Kernel.Get<LantavoScanQualityPresetController>());
            Bind<ILantavoColorProfileProvider>().To<LantavoColorProfileController>().InSingletonScope();
            Bind<LantavoRibbonGroupOriginalSettingViewModel>().ToMethod(c =>
            {
                // The page size controller makes itself the providers' page size provider, which the view model reads.
                c.Kernel.Get<ILantavoPageSizeController>();
                return new LantavoRibbonGroupOriginalSettingViewModel(c.Kernel.Get<ILantavoProviders>(), c.Kernel.Get<ILantavoScannerController>(), c.Kernel.Get<ILantavoScanController>());
            }).InSingletonScope();
            Bind<LantavoRibbonGroupCutModeViewModel>().ToSelf().InSingletonScope();
            Bind<LantavoRibbonGroupMediaSizeViewModel>().ToSelf().InSingletonScope();
            Bind<LantavoRibbonGroupFileSettingViewModel>().ToMethod(c =>
            {
                // The file format output preset controller makes itself the providers' preset provider, which the view model reads.
                c.Kernel.Get<ILantavoFileFormatOutputPresetController>();
                // The group stands on the print and the scan tab: it works on the scan tab's job while that tab is the working tab.
                var ui = c.Kernel.Get<LantavoImageProUiViewModel>();
                Func<Guid> workingJobKey = () => ui.IsScanTabVisible ? c.Kernel.Get<LantavoScanViewModel>().JobKey : c.Kernel.Get<LantavoClientJobCreatorViewModel>().JobKey;
                var fileSetting = new LantavoRibbonGroupFileSettingViewModel(c.Kernel.Get<ILantavoJobItemsController>(), c.Kernel.Get<ILantavoUserAccountingController>(),
                    c.Kernel.Get<ILantavoListEntryProvider<LantavoFilenameMacro>>(), c.Kernel.Get<ILantavoProviders>(), c.Kernel.Get<ILantavoFeatureManager>())
                    { JobKey = workingJobKey() };
                ui.PropertyChanged += (sender, e) => fileSetting.JobKey = workingJobKey();
                return fileSetting;
            }).InSingletonScope();
            Bind<LantavoRibbonGroupAccountingViewModel>().ToMethod(c => new LantavoRibbonGroupAccountingViewModel(c.Kernel.Get<ILantavoUserAccountingController>(),
                c.Kernel.Get<ILantavoConnectionController>(), c.Kernel.Get<ILantavoJobItemsController>(), c.Kernel.Get<ILantavoProviders>())
                { JobKey = c.Kernel.Get<LantavoClientJobCreatorViewModel>().JobKey }).InSingletonScope();
            Bind<LantavoRibbonGroupManipulateScanViewModel>().ToSelf().InSingletonScope();
            Bind<LantavoNestingSettingViewModel>().ToMethod(c => new LantavoNestingSettingViewModel(c.Kernel.Get<ILantavoJobItemsController>())
                { JobKey = c.Kernel.Get<LantavoClientJobCreatorViewModel>().JobKey }).InSingletonScope();
            Bind<LantavoPanelSettingViewModel>().ToSelf().InSingletonScope();
            Bind<LantavoTechnicalLabelSettingViewModel>().ToSelf().InSingletonScope();
            Bind<LantavoScalingPlacementViewModel>().ToSelf().InSingletonScope();
            Bind<LantavoScannerStatusViewModel>().ToSelf().InSingletonScope();
            Bind<LantavoClientJobInformationViewModel>().ToMethod(c => new LantavoClientJobInformationViewModel(c.Kernel.Get<ILantavoJobItemsController>(),
                c.Kernel.Get<ILantavoPageSizeProvider>(), c.Kernel.Get<ILantavoSettingController>())
                { JobKey = c.Kernel.Get<LantavoClientJobCreatorViewModel>().JobKey }).InSingletonScope();
            Bind<LantavoScannerAdministrationViewModel>().ToSelf().InSingletonScope();
            Bind<LantavoClientConnectionSettingControlViewModel>().ToSelf().InSingletonScope();
            // The print tab's submit and template ribbon groups work on the print job creator's job.
            Bind<LantavoRibbonGroupSubmitViewModel>().ToMethod(c => new LantavoRibbonGroupSubmitViewModel(c.Kernel.Get<ILantavoConnectionController>(), c.Kernel.Get<ILantavoJobItemsController>(),
                c.Kernel.Get<ILantavoAuthenticationProvider>(), c.Kernel.Get<ILantavoSettingController>(), c.Kernel.Get<ILantavoJobQueuesController>(),
                c.Kernel.Get<ILantavoClientSettingController<LantavoWpfClientSettingBase>>()) { JobKey = c.Kernel.Get<LantavoClientJobCreatorViewModel>().JobKey }).InSingletonScope();
            Bind<LantavoRibbonGroupTemplateViewModel>().ToMethod(c => new LantavoRibbonGroupTemplateViewModel(c.Kernel.Get<ILantavoJobItemsController>(), c.Kernel.Get<ILantavoJobTemplateSubsetProvider>(),
                c.Kernel.Get<ILantavoAuthenticationProvider>(), c.Kernel.Get<ILantavoFeatureManager>(), c.Kernel.Get<ILantavoProviders>()) { JobKey = c.Kernel.Get<LantavoClientJobCreatorViewModel>().JobKey }).InSingletonScope();
        }
    }
}

using De.DalnoVel;
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.Server.Logic;
using Ninject;
using Ninject.Modules;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Binds the services of the server to their classes: the managers are singletons, each service session gets its own
    /// <see cref="LantavoServerCore"/>. File routing and file detail depend on whether the server type is offline.
    /// </summary>
    public sealed class LantavoServerNinjectModule : NinjectModule
    {
        private readonly LantavoServerType _serverType;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoServerNinjectModule"/> class for a server type.
        /// </summary>
        public LantavoServerNinjectModule(LantavoServerType serverType)
        {
            _serverType = serverType;
        }

        /// <summary>
        /// Loads the bindings.
        /// </summary>
        public override void Load()
        {
            Bind<LantavoServerType>().ToConstant(_serverType);
            Bind<ILantavoProviders>().To<LantavoProviders>().InSingletonScope();

            Bind<LantavoSessionManager>().ToSelf().InSingletonScope();
            Bind<ILantavoSessionManager>().ToMethod(c => c.Kernel.Get<LantavoSessionManager>());
            Bind<ILantavoSessionManager<ILantavoServiceCallback>>().ToMethod(c => c.Kernel.Get<LantavoSessionManager>());
            Bind<LantavoCallbackManager>().ToSelf().InSingletonScope();
            Bind<ILantavoCallbackManager>().ToMethod(c => c.Kernel.Get<LantavoCallbackManager>());
            Bind<ILantavoCallbackManager<ILantavoServiceCallback>>().ToMethod(c => c.Kernel.Get<LantavoCallbackManager>());

            Bind<LantavoSettingManager>().ToSelf().InSingletonScope();
            Bind<ILantavoSettingManager>().ToMethod(c => c.Kernel.Get<LantavoSettingManager>());
            Bind<ILantavoWorkflowSettingsProvider>().ToMethod(c => c.Kernel.Get<LantavoSettingManager>());

            Bind<ILantavoLicenseManager>().To<LantavoLicenseManager>().InSingletonScope();
            Bind<ILantavoMappingProvider<string, int>>().To<LantavoFeatureMappingProvider>().InSingletonScope();
            Bind<ILantavoAuthorizationService>().ToMethod(c => new LantavoAuthorizationService(
                new LantavoCheckActiveDongleFeaturesPostProcessor(c.Kernel.Get<ILantavoLicenseManager>(), c.Kernel.Get<ILantavoMappingProvider<string, int>>()),
                new LantavoFilterActiveDongleFeaturesPostprocessor(c.Kernel.Get<ILantavoLicenseManager>(), c.Kernel.Get<ILantavoMappingProvider<string, int>>()))).InSingletonScope();

            Bind<ILantavoGraphicsCoreCommandManager>().To<LantavoGraphicsCoreCommandManager>().InSingletonScope();
            Bind<ILantavoPrinterModuleManager>().To<LantavoPrinterModuleManager>().InSingletonScope();
            Bind<ILantavoPrintServiceManager>().To<LantavoPrintServiceManager>().InSingletonScope();
            Bind<ILantavoTargetManager>().To<LantavoTargetManager>().InSingletonScope();
            Bind<ILantavoMediaStorage>().To<LantavoMediaStorage>().InSingletonScope();
            Bind<ILantavoMediaManager>().To<LantavoMediaManager>().InSingletonScope();
            Bind<ILantavoTagManager>().To<LantavoTagManager>().InSingletonScope();
            Bind<ILantavoClusterJobTargeting>().To<LantavoDefaultClusterJobTargeting>().InSingletonScope();
            Bind<ILantavoJobManager>().To<LantavoJobManager>().InSingletonScope();
            Bind<ILantavoEngineJobManager>().To<LantavoEngineJobManager>().InSingletonScope();
            Bind<ILantavoScanJobManager>().To<LantavoScanJobManager>().InSingletonScope();
            Bind<ILantavoFilePoolManager>().To<LantavoFilePoolManager>().InSingletonScope();
            Bind<ILantavoFileSystemFactory>().To<LantavoFileSystemFactory>().InSingletonScope();
            Bind<ILantavoFileTransferManager>().To<LantavoFileTransferManager>().InSingletonScope();
            if (_serverType.IsOffline())
            {
                Bind<ILantavoFileRoutingManager>().To<LantavoFileRoutingManagerOffline>().InSingletonScope();
                Bind<LantavoFileDetailManagerOffline>().ToSelf().InSingletonScope();
                Bind<ILantavoFileDetailManagerOffline>().ToMethod(c => c.Kernel.Get<LantavoFileDetailManagerOffline>());
            }
            else
            {
                Bind<ILantavoFileRoutingManager>().To<LantavoFileRoutingManager>().InSingletonScope();
                Bind<ILantavoFileDetailManagerOffline>().ToMethod(c => c.Kernel.Get<ILantavoFileDetailManager>());
            }
            Bind<ILantavoFileDetailManager>().To<LantavoFileDetailManager>().InSingletonScope();
            Bind<ILantavoPreviewManager>().To<LantavoPreviewManager>().InSingletonScope();

            Bind<LantavoPageSizeManager>().ToSelf().InSingletonScope();
            Bind<ILantavoPageSizeManager>().ToMethod(c => c.Kernel.Get<LantavoPageSizeManager>());
            Bind<ILantavoPageSizeProvider>().ToMethod(c => c.Kernel.Get<LantavoPageSizeManager>());

            Bind<ILantavoPresetManager<LantavoPrintQualityPreset>>().To<LantavoPrintQualityPresetManager>().InSingletonScope();
            Bind<ILantavoPresetManager<LantavoScanQualityPreset>>().To<LantavoScanQualityPresetManager>().InSingletonScope();
            Bind<LantavoStampPresetManager>().ToSelf().InSingletonScope();
            Bind<ILantavoStampPresetManager>().ToMethod(c => c.Kernel.Get<LantavoStampPresetManager>());
            Bind<ILantavoPresetManager<LantavoStampPreset>>().ToMethod(c => c.Kernel.Get<LantavoStampPresetManager>());
            Bind<ILantavoStampPresetProvider>().ToMethod(c => c.Kernel.Get<LantavoStampPresetManager>());
            Bind<ILantavoStampImageManager>().To<LantavoStampImageManager>().InSingletonScope();
            Bind<LantavoImagePresetManager>().ToSelf().InSingletonScope();
            Bind<ILantavoImagePresetManager>().ToMethod(c => c.Kernel.Get<LantavoImagePresetManager>());
            Bind<ILantavoPresetManager<LantavoImageEntry>>().ToMethod(c => c.Kernel.Get<LantavoImagePresetManager>());
            Bind<LantavoFontPresetManager>().ToSelf().InSingletonScope();
            Bind<ILantavoFontPresetManager>().ToMethod(c => c.Kernel.Get<LantavoFontPresetManager>());
            Bind<ILantavoPresetManager<LantavoFontEntry>>().ToMethod(c => c.Kernel.Get<LantavoFontPresetManager>());
            Bind<LantavoFoldingPresetManager>().ToSelf().InSingletonScope();
            Bind<ILantavoPresetManager<LantavoFoldingPreset>>().ToMethod(c => c.Kernel.Get<LantavoFoldingPresetManager>());
            Bind<ILantavoListEntryProvider<LantavoFoldingPreset>>().ToMethod(c => c.Kernel.Get<LantavoFoldingPresetManager>());
            Bind<ILantavoFoldingPresetProvider>().ToMethod(c => c.Kernel.Get<LantavoFoldingPresetManager>());
            Bind<ILantavoPresetManager<LantavoHpglPreset>>().To<LantavoHpglPresetManager>().InSingletonScope();
            Bind<ILantavoPresetManager<LantavoPsPreset>>().To<LantavoPsPresetManager>().InSingletonScope();
            Bind<LantavoFileFormatOutputPresetManager>().ToSelf().InSingletonScope();
            Bind<ILantavoPresetManager<LantavoFileFormatOutputPreset>>().ToMethod(c => c.Kernel.Get<LantavoFileFormatOutputPresetManager>());
            Bind<ILantavoListEntryProvider<LantavoFileFormatOutputPreset>>().ToMethod(c => c.Kernel.Get<LantavoFileFormatOutputPresetManager>());
            Bind<ILantavoScaleFactorsProvider>().To<LantavoScaleFactorsProvider>().InSingletonScope();
            Bind<ILantavoPresetManager<LantavoScalingPlacementPreset>>().To<LantavoScalingPlacementPresetManager>().InSingletonScope();
            Bind<ILantavoPresetManager<LantavoTechnicalLabelPreset>>().To<LantavoTechnicalLabelPresetManager>().InSingletonScope();
            Bind<LantavoAccountingTierEntryManager>().ToSelf().InSingletonScope();
            Bind<ILantavoPresetManager<LantavoAccountingTierEntry>>().ToMethod(c => c.Kernel.Get<LantavoAccountingTierEntryManager>());
            Bind<ILantavoListEntryProvider<LantavoAccountingTierEntry>>().ToMethod(c => c.Kernel.Get<LantavoAccountingTierEntryManager>());
            Bind<LantavoHotFolderPresetManager>().ToSelf().InSingletonScope();
            Bind<ILantavoPresetManager<LantavoHotFolderPreset>>().ToMethod(c => c.Kernel.Get<LantavoHotFolderPresetManager>());
            Bind<ILantavoHotFolderPresetProvider>().ToMethod(c => c.Kernel.Get<LantavoHotFolderPresetManager>());
            Bind<LantavoEmailPrintPresetManager>().ToSelf().InSingletonScope();
            Bind<ILantavoPresetManager<LantavoEmailPrintPreset>>().ToMethod(c => c.Kernel.Get<LantavoEmailPrintPresetManager>());
            Bind<ILantavoEmailPrintPresetProvider>().ToMethod(c => c.Kernel.Get<LantavoEmailPrintPresetManager>());
            Bind<LantavoColorProfileManager>().ToSelf().InSingletonScope();
            Bind<ILantavoPresetManager<LantavoColorProfile>>().ToMethod(c => c.Kernel.Get<LantavoColorProfileManager>());
            Bind<ILantavoColorProfileProvider>().ToMethod(c => c.Kernel.Get<LantavoColorProfileManager>());

            Bind<ILantavoTemplateManager>().To<LantavoTemplateManager>().InSingletonScope();
            Bind<ILantavoEmailSender>().To<LantavoEmailSender>().InSingletonScope();
            Bind<ILantavoNotificationManager>().To<LantavoNotificationManager>().InSingletonScope();
            Bind<ILantavoAccountingLogManager>().To<LantavoAccountingLogManager>().InSingletonScope();
            Bind<IMidaNorManager>().To<MidaNorManager>().InSingletonScope();
            Bind<ILantavoSoftwareUpdateManager>().To<LantavoSoftwareUpdateManager>().InSingletonScope();
            Bind<ILantavoScannerListManager>().To<LantavoScannerListManager>().InSingletonScope();
            Bind<ILantavoScannerManager>().To<LantavoScannerManager>().InSingletonScope();
            Bind<LantavoUserAccountingManager2>().ToSelf().InSingletonScope();
            Bind<ILantavoUserAccountingManager>().ToMethod(c => c.Kernel.Get<LantavoUserAccountingManager2>());
            Bind<ILantavoUserAccountingManagerBase>().ToMethod(c => c.Kernel.Get<LantavoUserAccountingManager2>());
            Bind<ILantavoUserAccountingProvider>().ToMethod(c => c.Kernel.Get<LantavoUserAccountingManager2>());
            Bind<ILantavoGraphicsEngineManager>().To<LantavoGraphicsEngineManager>().InSingletonScope();
            Bind<ILantavoPowerSaveManager>().To<LantavoPowerSaveManager>().InSingletonScope();
            Bind<ILantavoLogFileManager>().To<LantavoLogFileManager>().InSingletonScope();

            Bind<LantavoServerCore>().ToSelf().InTransientScope();
        }
    }
}

using System;
using De.Lantavo.Client.RichClient.ViewModels;
using De.Lantavo.Client.XamlTools.ViewModels;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// Gives the views the program's view models, built once by the program's kernel (see <see cref="App"/>).
    /// </summary>
    public static class LantavoViewModelLocator
    {
        /// <summary>
        /// Gets or sets the kernel that builds the view models; the program sets it at its start.
        /// </summary>
        public static IKernel Kernel { get; set; }

        /// <summary>
        /// Gets the view model of the program's window: visible tabs, server type, panes.
        /// </summary>
        public static LantavoImageProUiViewModel ImageProUiViewModelStatic
        {
            get { return Kernel.Get<LantavoImageProUiViewModel>(); }
        }

        /// <summary>
        /// Gets the view model of the connection to the server.
        /// </summary>
        public static LantavoServerConnectionViewModel ServerConnectionViewModelStatic
        {
            get { return Kernel.Get<LantavoServerConnectionViewModel>(); }
        }

        /// <summary>
        /// Gets the view model of the print job creator.
        /// </summary>
        public static LantavoClientJobCreatorViewModel ClientJobCreatorViewModelStatic
        {
            get { return Kernel.Get<LantavoClientJobCreatorViewModel>(); }
        }

        /// <summary>
        /// Gets the view model of the printer this client drives.
        /// </summary>
        public static LantavoHostPrinterViewModel HostPrinterViewModelStatic
        {
            get { return Kernel.Get<LantavoHostPrinterViewModel>(); }
        }

        /// <summary>
        /// Gets the view model of the main ribbon.
        /// </summary>
        public static LantavoMainRibbonControlViewModel MainRibbonControlViewModelStatic
        {
            get { return Kernel.Get<LantavoMainRibbonControlViewModel>(); }
        }
    

        /// <summary>
        /// Gets the view model of the template editor.
        /// </summary>
        public static LantavoTemplateAdministrationViewModel TemplateAdministrationViewModelStatic
        {
            get { return Kernel.Get<LantavoTemplateAdministrationViewModel>(); }
        }

        /// <summary>
        /// Gets the view model of the job monitor (the pending jobs).
        /// </summary>
        public static LantavoClientJobMonitorViewModel ClientJobMonitorViewModelStatic
        {
            get { return Kernel.Get<LantavoClientJobMonitorViewModel>(); }
        }

        /// <summary>
        /// Gets the view model of the job history (the finished jobs).
        /// </summary>
        public static LantavoClientJobHistoryViewModel ClientJobHistoryViewModelStatic
        {
            get { return Kernel.Get<LantavoClientJobHistoryViewModel>(); }
        }

        /// <summary>
        /// Gets the editor of the output file settings that the file setting ribbon group works with.
        /// </summary>
        public static LantavoFileFormatOutputPresetAdministrationViewModel FileFormatOutputPresetWorkingViewModelStatic
        {
            get { return Kernel.Get<LantavoFileFormatOutputPresetAdministrationViewModel>(); }
        }

        /// <summary>
        /// Gets the view model of the scan job creator.
        /// </summary>
        public static LantavoScanViewModel ScanViewModelStatic
        {
            get { return Kernel.Get<LantavoScanViewModel>(); }
        }

        /// <summary>
        /// Gets the view model of the copy job creator.
        /// </summary>
        public static LantavoCopyViewModel CopyViewModelStatic
        {
            get { return Kernel.Get<LantavoCopyViewModel>(); }
        }

        /// <summary>
        /// Gets the view model of the file rename job creator.
        /// </summary>
        public static LantavoClientFilesRenameCreatorViewModel ClientFilesRenameCreatorViewModelStatic
        {
            get { return Kernel.Get<LantavoClientFilesRenameCreatorViewModel>(); }
        }

        /// <summary>
        /// Gets the view model of the original settings ribbon group (the scan size of the selected page).
        /// </summary>
        public static LantavoRibbonGroupOriginalSettingViewModel RibbonGroupOriginalSettingViewModelStatic
        {
            get { return Kernel.Get<LantavoRibbonGroupOriginalSettingViewModel>(); }
        }

        /// <summary>
        /// Gets the view model of the cut mode ribbon group.
        /// </summary>
        public static LantavoRibbonGroupCutModeViewModel RibbonGroupCutModeViewModelStatic
        {
            get { return Kernel.Get<LantavoRibbonGroupCutModeViewModel>(); }
        }

        /// <summary>
        /// Gets the view model of the media size ribbon group.
        /// </summary>
        public static LantavoRibbonGroupMediaSizeViewModel RibbonGroupMediaSizeViewModelStatic
        {
            get { return Kernel.Get<LantavoRibbonGroupMediaSizeViewModel>(); }
        }

        /// <summary>
        /// Gets the view model of the file settings ribbon group.
        /// </summary>
        public static LantavoRibbonGroupFileSettingViewModel RibbonGroupFileSettingViewModelStatic
        {
            get { return Kernel.Get<LantavoRibbonGroupFileSettingViewModel>(); }
        }

        /// <summary>
        /// Gets the view model of the accounting ribbon group.
        /// </summary>
        public static LantavoRibbonGroupAccountingViewModel RibbonGroupAccountingViewModelStatic
        {
            get { return Kernel.Get<LantavoRibbonGroupAccountingViewModel>(); }
        }

        /// <summary>
        /// Gets the view model of the scan menus of the manipulate ribbon group.
        /// </summary>
        public static LantavoRibbonGroupManipulateScanViewModel RibbonGroupManipulateScanViewModelStatic
        {
            get { return Kernel.Get<LantavoRibbonGroupManipulateScanViewModel>(); }
        }

        /// <summary>
        /// Gets the view model of the nesting ribbon group.
        /// </summary>
        public static LantavoNestingSettingViewModel NestingSettingViewModelStatic
        {
            get { return Kernel.Get<LantavoNestingSettingViewModel>(); }
        }

        /// <summary>
        /// Gets the view model of the paneling ribbon group.
        /// </summary>
        public static LantavoPanelSettingViewModel PanelSettingViewModelStatic
        {
            get { return Kernel.Get<LantavoPanelSettingViewModel>(); }
        }

        /// <summary>
        /// Gets the view model of the technical label ribbon group.
        /// </summary>
        public static LantavoTechnicalLabelSettingViewModel TechnicalLabelSettingViewModelStatic
        {
            get { return Kernel.Get<LantavoTechnicalLabelSettingViewModel>(); }
        }

        /// <summary>
        /// Gets the view model of the scaling and placement ribbon groups.
        /// </summary>
        public static LantavoScalingPlacementViewModel ScalingPlacementViewModelStatic
        {
            get { return Kernel.Get<LantavoScalingPlacementViewModel>(); }
        }

        /// <summary>
        /// Gets the view model of the printer status pane (the server's status).
        /// </summary>
        public static LantavoServerStatusViewModel ServerStatusViewModelStatic
        {
            get { return Kernel.Get<LantavoServerStatusViewModel>(); }
        }

        /// <summary>
        /// Gets the view model of the scanner status pane.
        /// </summary>
        public static LantavoScannerStatusViewModel ScannerStatusViewModelStatic
        {
            get { return Kernel.Get<LantavoScannerStatusViewModel>(); }
        }

        /// <summary>
        /// Gets the view model of the roll preview pane.
        /// </summary>
        public static LantavoRollPreviewViewModel RollPreviewViewModelStatic
        {
            get { return Kernel.Get<LantavoRollPreviewViewModel>(); }
        }

        /// <summary>
        /// Gets the view model of the information pane (the print tab's job).
        /// </summary>
        public static LantavoClientJobInformationViewModel ClientJobInformationViewModelStatic
        {
            get { return Kernel.Get<LantavoClientJobInformationViewModel>(); }
        }

        /// <summary>
        /// Gets the view model of the scanner administration preferences.
        /// </summary>
        public static LantavoScannerAdministrationViewModel ScannerAdministrationViewModelStatic
        {
            get { return Kernel.Get<LantavoScannerAdministrationViewModel>(); }
        }

        /// <summary>
        /// Gets the view model of the preferences, template and job validation settings of the client setting.
        /// </summary>
        public static LantavoClientConnectionSettingControlViewModel ClientConnectionSettingControlViewModelStatic
        {
            get { return Kernel.Get<LantavoClientConnectionSettingControlViewModel>(); }
        }

        /// <summary>
        /// Gets the view model of the submit ribbon group, on the print tab's job.
        /// </summary>
        public static LantavoRibbonGroupSubmitViewModel RibbonGroupSubmitViewModelStatic
        {
            get { return Kernel.Get<LantavoRibbonGroupSubmitViewModel>(); }
        }

        /// <summary>
        /// Gets the view model of the template ribbon group, on the print tab's job.
        /// </summary>
        public static LantavoRibbonGroupTemplateViewModel RibbonGroupTemplateViewModelStatic
        {
            get { return Kernel.Get<LantavoRibbonGroupTemplateViewModel>(); }
        }
    }
}

namespace De.Lantavo.Client.RichClient.ViewModels
{
  using System;
  using System.ComponentModel;
  using De.Lantavo.Client.Common;
  using De.Lantavo.Client.Common.Controllers;
  using De.Lantavo.Client.XamlTools.ViewModelHelpers;
  using De.DorraRo;
  using De.DorraRo.Model;
  using GalaSoft.MvvmLight.Messaging;

  /// <summary>
  /// Represents settings and help values for the UI.
  /// </summary>
  public class LantavoImageProUiViewModel : LantavoJobScanSettingHolderViewModelBase
  {
    #region Constant Fields

    /// <summary>
    /// The <see cref="UserInterfaceMode" /> property's name.
    /// </summary>
    public const string UserInterfaceModePropertyName = "UserInterfaceMode";

    /// <summary>
    /// The <see cref="ServerType" /> property's name.
    /// </summary>
    public const string ServerTypePropertyName = "ServerType";

    /// <summary>
    /// The <see cref="IsAccountingVisible" /> property's name.
    /// </summary>
    public const string IsAccountingVisiblePropertyName = "IsAccountingVisible";

    /// <summary>
    /// The <see cref="IsCopiesVisible" /> property's name.
    /// </summary>
    public const string IsCopiesVisiblePropertyName = "IsCopiesVisible";

    /// <summary>
    /// The <see cref="IsExitTrayVisible" /> property's name.
    /// </summary>
    public const string IsExitTrayVisiblePropertyName = "IsExitTrayVisible";

    /// <summary>
    /// The <see cref="IsFileHandlingVisible" /> property's name.
    /// </summary>
    public const string IsFileHandlingVisiblePropertyName = "IsFileHandlingVisible";

    /// <summary>
    /// The <see cref="IsFoldingPresetsVisible" /> property's name.
    /// </summary>
    public const string IsFoldingPresetsVisiblePropertyName = "IsFoldingPresetsVisible";

    /// <summary>
    /// The <see cref="IsHpglPresetsVisible" /> property's name.
    /// </summary>
    public const string IsHpglPresetsVisiblePropertyName = "IsHpglPresetsVisible";

    /// <summary>
    /// The <see cref="IsIgnoreWastageVisible" /> property's name.
    /// </summary>
    public const string IsIgnoreWastageVisiblePropertyName = "IsIgnoreWastageVisible";

    /// <summary>
    /// The <see cref="IsPanesVisible" /> property's name.
    /// </summary>
    public const string IsPanesVisiblePropertyName = "IsPanesVisible";

    /// <summary>
    /// The <see cref="IsFileFormatVisible" /> property's name.
    /// </summary>
    public const string IsFileFormatVisiblePropertyName = "IsFileFormatVisible";

    /// <summary>
    /// The <see cref="IsInformationPaneVisible" /> property's name.
    /// </summary>
    public const string IsInformationPaneVisiblePropertyName = "IsInformationPaneVisible";

    /// <summary>
    /// The <see cref="IsPrinterStatusButtonVisible" /> property's name.
    /// </summary>
    public const string IsPrinterStatusButtonVisiblePropertyName = "IsPrinterStatusButtonVisible";

    /// <summary>
    /// The <see cref="IsPrinterStatusButtonEnabled" /> property's name.
    /// </summary>
    public const string IsPrinterStatusButtonEnabledPropertyName = "IsPrinterStatusButtonEnabled";

    /// <summary>
    /// The <see cref="IsScannerStatusButtonVisible" /> property's name.
    /// </summary>
    public const string IsScannerStatusButtonVisiblePropertyName = "IsScannerStatusButtonVisible";

    /// <summary>
    /// The <see cref="IsScannerStatusButtonEnabled" /> property's name.
    /// </summary>
    public const string IsScannerStatusButtonEnabledPropertyName = "IsScannerStatusButtonEnabled";

    /// <summary>
    /// The <see cref="IsJobCreatorOrderVisible" /> property's name.
    /// </summary>
    public const string IsJobCreatorOrderVisiblePropertyName = "IsJobCreatorOrderVisible";

    /// <summary>
    /// The <see cref="IsJobHistoryActionsVisible" /> property's name.
    /// </summary>
    public const string IsJobHistoryActionsVisiblePropertyName = "IsJobHistoryActionsVisible";

    /// <summary>
    /// The <see cref="IsJobMonitorActionsVisible" /> property's name.
    /// </summary>
    public const string IsJobMonitorActionsVisiblePropertyName = "IsJobMonitorActionsVisible";

    /// <summary>
    /// The <see cref="IsJobMonitorOrderVisible" /> property's name.
    /// </summary>
    public const string IsJobMonitorOrderVisiblePropertyName = "IsJobMonitorOrderVisible";

    /// <summary>
    /// The <see cref="IsLabelVisible" /> property's name.
    /// </summary>
    public const string IsLabelVisiblePropertyName = "IsLabelVisible";

    /// <summary>
    /// The <see cref="IsManipulateVisible" /> property's name.
    /// </summary>
    public const string IsManipulateVisiblePropertyName = "IsManipulateVisible";

    /// <summary>
    /// The <see cref="IsMediaVisible" /> property's name.
    /// </summary>
    public const string IsMediaVisiblePropertyName = "IsMediaVisible";

    /// <summary>
    /// The <see cref="IsServerConnectionControlVisible" /> property's name.
    /// </summary>
    public const string IsServerConnectionControlVisiblePropertyName = "IsServerConnectionControlVisible";

    /// <summary>
    /// The <see cref="IsMainTabBarVisible" /> property's name.
    /// </summary>
    public const string IsMainTabBarVisiblePropertyName = "IsMainTabBarVisible";

    /// <summary>
    /// The <see cref="IsNestingVisible" /> property's name.
    /// </summary>
    public const string IsNestingVisiblePropertyName = "IsNestingVisible";

    /// <summary>
    /// The <see cref="IsOffsetVisible" /> property's name.
    /// </summary>
    public const string IsOffsetVisiblePropertyName = "IsOffsetVisible";

    /// <summary>
    /// The <see cref="IsOptionsVisible" /> property's name.
    /// </summary>
    public const string IsOptionsVisiblePropertyName = "IsOptionsVisible";

    /// <summary>
    /// The <see cref="IsPanelingVisible" /> property's name.
    /// </summary>
    public const string IsPanelingVisiblePropertyName = "IsPanelingVisible";

    /// <summary>
    /// The <see cref="IsPlacementVisible" /> property's name.
    /// </summary>
    public const string IsPlacementVisiblePropertyName = "IsPlacementVisible";

    /// <summary>
    /// The <see cref="IsPrintQualityPresetsVisible" /> property's name.
    /// </summary>
    public const string IsPrintQualityPresetsVisiblePropertyName = "IsPrintQualityPresetsVisible";

    /// <summary>
    /// The <see cref="IsPsPresetsVisible" /> property's name.
    /// </summary>
    public const string IsPsPresetsVisiblePropertyName = "IsPsPresetsVisible";

    /// <summary>
    /// The <see cref="IsRemoveWhiteBordersVisible" /> property's name.
    /// </summary>
    public const string IsRemoveWhiteBordersVisiblePropertyName = "IsRemoveWhiteBordersVisible";

    /// <summary>
    /// The <see cref="IsScalingVisible" /> property's name.
    /// </summary>
    public const string IsScalingVisiblePropertyName = "IsScalingVisible";

    /// <summary>
    /// The <see cref="IsScalingPresetsVisible" /> property's name.
    /// </summary>
    public const string IsScalingPresetsVisiblePropertyName = "IsScalingPresetsVisible";

    /// <summary>
    /// The <see cref="IsSecurePrintingVisible" /> property's name.
    /// </summary>
    public const string IsSecurePrintingVisiblePropertyName = "IsSecurePrintingVisible";

    /// <summary>
    /// The <see cref="IsSelectionVisible" /> property's name.
    /// </summary>
    public const string IsSelectionVisiblePropertyName = "IsSelectionVisible";

    /// <summary>
    /// The <see cref="IsSeparatorSheetVisible" /> property's name.
    /// </summary>
    public const string IsSeparatorSheetVisiblePropertyName = "IsSeparatorSheetVisible";

    /// <summary>
    /// The <see cref="IsStampPresetsVisible" /> property's name.
    /// </summary>
    public const string IsStampPresetsVisiblePropertyName = "IsStampPresetsVisible";

    /// <summary>
    /// The <see cref="IsSubmitVisible" /> property's name.
    /// </summary>
    public const string IsSubmitVisiblePropertyName = "IsSubmitVisible";

    /// <summary>
    /// The <see cref="IsTemplateVisible" /> property's name.
    /// </summary>
    public const string IsTemplateVisiblePropertyName = "IsTemplateVisible";

    /// <summary>
    /// The <see cref="IsViewerToolsVisible" /> property's name.
    /// </summary>
    public const string IsViewerToolsVisiblePropertyName = "IsViewerToolsVisible";

    /// <summary>
    /// The <see cref="IsScanTabVisible" /> property's name.
    /// </summary>
    public const string IsScanTabVisiblePropertyName = "IsScanTabVisible";

    /// <summary>
    /// The <see cref="IsPrintTabVisible" /> property's name.
    /// </summary>
    public const string IsPrintTabVisiblePropertyName = "IsPrintTabVisible";

    /// <summary>
    /// The <see cref="IsCopyTabVisible" /> property's name.
    /// </summary>
    public const string IsCopyTabVisiblePropertyName = "IsCopyTabVisible";

    /// <summary>
    /// The <see cref="IsRenameTabVisible" /> property's name.
    /// </summary>
    public const string IsRenameTabVisiblePropertyName = "IsRenameTabVisible";

    /// <summary>
    /// The <see cref="IsHighResolutionPrintPreviewVisible" /> property's name.
    /// </summary>
    public const string IsHighResolutionPrintPreviewVisiblePropertyName = "IsHighResolutionPrintPreviewVisible";

    /// <summary>
    /// The <see cref="IsHighResolutionScanPreviewVisible" /> property's name.
    /// </summary>
    public const string IsHighResolutionScanPreviewVisiblePropertyName = "IsHighResolutionScanPreviewVisible";

    /// <summary>
    /// The <see cref="IsHighResolutionCopyPreviewVisible" /> property's name.
    /// </summary>
    public const string IsHighResolutionCopyPreviewVisiblePropertyName = "IsHighResolutionCopyPreviewVisible";

    /// <summary>
    /// The <see cref="IsHighResolutionRenamePreviewVisible" /> property's name.
    /// </summary>
    public const string IsHighResolutionRenamePreviewVisiblePropertyName = "IsHighResolutionRenamePreviewVisible";

    /// <summary>
    /// The <see cref="IsPreviewPaneVisible" /> property's name.
    /// </summary>
    public const string IsPreviewPaneVisiblePropertyName = "IsPreviewPaneVisible";

    /// <summary>
    /// The <see cref="IsRollPreviewVisible" /> property's name.
    /// </summary>
    public const string IsRollPreviewVisiblePropertyName = "IsRollPreviewVisible";

    /// <summary>
    /// The <see cref="IsBwPostProcessingVisible" /> property's name.
    /// </summary>
    public const string IsBwPostProcessingVisiblePropertyName = "IsBwPostProcessingVisible";

    /// <summary>
    /// The <see cref="IsBwScannerOptionsVisible" /> property's name.
    /// </summary>
    public const string IsBwScannerOptionsVisiblePropertyName = "IsBwScannerOptionsVisible";

    /// <summary>
    /// The <see cref="IsCmykOptionsVisible" /> property's name.
    /// </summary>
    public const string IsCmykOptionsVisiblePropertyName = "IsCmykOptionsVisible";

    /// <summary>
    /// The <see cref="IsGrayAdvancedVisible" /> property's name.
    /// </summary>
    public const string IsGrayAdvancedVisiblePropertyName = "IsGrayAdvancedVisible";

    /// <summary>
    /// The <see cref="IsBwPointVisible" /> property's name.
    /// </summary>
    public const string IsBwPointVisiblePropertyName = "IsBwPointVisible";

    /// <summary>
    /// The <see cref="IsSpecialFilterVisible" /> property's name.
    /// </summary>
    public const string IsSpecialFilterVisiblePropertyName = "IsSpecialFilterVisible";

    /// <summary>
    /// The <see cref="IsLabColorAdjustVisible" /> property's name.
    /// </summary>
    public const string IsLabColorAdjustVisiblePropertyName = "IsLabColorAdjustVisible";

    /// <summary>
    /// The <see cref="IsLabOptionsVisible" /> property's name.
    /// </summary>
    public const string IsLabOptionsVisiblePropertyName = "IsLabOptionsVisible";

    /// <summary>
    /// The <see cref="IsProfileOptionsVisible" /> property's name.
    /// </summary>
    public const string IsProfileOptionsVisiblePropertyName = "IsProfileOptionsVisible";

    /// <summary>
    /// The <see cref="IsLabColorExchangeVisible" /> property's name.
    /// </summary>
    public const string IsLabColorExchangeVisiblePropertyName = "IsLabColorExchangeVisible";

    /// <summary>
    /// The <see cref="IsRgbGammaCorrectionVisible" /> property's name.
    /// </summary>
    public const string IsRgbGammaCorrectionVisiblePropertyName = "IsRgbGammaCorrectionVisible";

    /// <summary>
    /// The <see cref="IsRgbGrayCorrectionVisible" /> property's name.
    /// </summary>
    public const string IsRgbGrayCorrectionVisiblePropertyName = "IsRgbGrayCorrectionVisible";

    /// <summary>
    /// The <see cref="IsSpyVisible" /> property's name.
    /// </summary>
    public const string IsSpyVisiblePropertyName = "IsSpyVisible";

    /// <summary>
    /// The <see cref="IsAoiVisible" /> property's name.
    /// </summary>
    public const string IsAoiVisiblePropertyName = "IsAoiVisible";

    /// <summary>
    /// The <see cref="IsNavigatorVisible" /> property's name.
    /// </summary>
    public const string IsNavigatorVisiblePropertyName = "IsNavigatorVisible";

    /// <summary>
    /// The <see cref="IsColorSpaceVisible" /> property's name.
    /// </summary>
    public const string IsColorSpaceVisiblePropertyName = "IsColorSpaceVisible";

    /// <summary>
    /// The <see cref="IsDeskewVisible" /> property's name.
    /// </summary>
    public const string IsDeskewVisiblePropertyName = "IsDeskewVisible";

    /// <summary>
    /// The <see cref="IsFormatVisible" /> property's name.
    /// </summary>
    public const string IsFormatVisiblePropertyName = "IsFormatVisible";

    /// <summary>
    /// The <see cref="IsOriginalSettingsVisible" /> property's name.
    /// </summary>
    public const string IsOriginalSettingsVisiblePropertyName = "IsOriginalSettingsVisible";

    /// <summary>
    /// The <see cref="IsFileSettingsVisible" /> property's name.
    /// </summary>
    public const string IsFileSettingsVisiblePropertyName = "IsFileSettingsVisible";

    /// <summary>
    /// The <see cref="IsScanQualityPresetsVisible" /> property's name.
    /// </summary>
    public const string IsScanQualityPresetsVisiblePropertyName = "IsScanQualityPresetsVisible";

    /// <summary>
    /// The <see cref="IsMarginsVisible" /> property's name.
    /// </summary>
    public const string IsMarginsVisiblePropertyName = "IsMarginsVisible";

    /// <summary>
    /// The <see cref="IsMediaSizeVisible" /> property's name.
    /// </summary>
    public const string IsMediaSizeVisiblePropertyName = "IsMediaSizeVisible";

    /// <summary>
    /// The <see cref="IsCutModeVisible" /> property's name.
    /// </summary>
    public const string IsCutModeVisiblePropertyName = "IsCutModeVisible";

    /// <summary>
    /// The <see cref="IsResolutionVisible" /> property's name.
    /// </summary>
    public const string IsResolutionVisiblePropertyName = "IsResolutionVisible";

    /// <summary>
    /// The <see cref="IsJobQueuePaneVisible" /> property's name.
    /// </summary>
    public const string IsJobQueuePaneVisiblePropertyName = "IsJobQueuePaneVisible";

    /// <summary>
    /// The <see cref="IsJobHistoryPaneVisible" /> property's name.
    /// </summary>
    public const string IsJobHistoryPaneVisiblePropertyName = "IsJobHistoryPaneVisible";

    /// <summary>
    /// The <see cref="IsJobCreatorPaneVisible" /> property's name.
    /// </summary>
    public const string IsJobCreatorPaneVisiblePropertyName = "IsJobCreatorPaneVisible";

    /// <summary>
    /// The <see cref="IsPrinterStatusPaneVisible" /> property's name.
    /// </summary>
    public const string IsPrinterStatusPaneVisiblePropertyName = "IsPrinterStatusPaneVisible";

    /// <summary>
    /// The <see cref="IsScannerStatusPaneVisible" /> property's name.
    /// </summary>
    public const string IsScannerStatusPaneVisiblePropertyName = "IsScannerStatusPaneVisible";

    /// <summary>
    /// The <see cref="IsScanPossible" /> property's name.
    /// </summary>
    public const string IsScanPossiblePropertyName = "IsScanPossible";

    /// <summary>
    /// The <see cref="IsPrintPossible" /> property's name.
    /// </summary>
    public const string IsPrintPossiblePropertyName = "IsPrintPossible";

    /// <summary>
    /// The <see cref="IsCopyPossible" /> property's name.
    /// </summary>
    public const string IsCopyPossiblePropertyName = "IsCopyPossible";

    /// <summary>
    /// The <see cref="IsRenamePossible" /> property's name.
    /// </summary>
    public const string IsRenamePossiblePropertyName = "IsRenamePossible";

    /// <summary>
    /// The <see cref="IsScanCopyPrintSelectionPossible" /> property's name.
    /// </summary>
    public const string IsScanCopyPrintSelectionPossiblePropertyName = "IsScanCopyPrintSelectionPossible";

    #endregion

    #region Fields

    /// <summary>
    /// The scanner controller.
    /// </summary>
    private readonly ILantavoScannerController _scannerController;

    /// <summary>
    /// The client setting.
    /// </summary>
    private readonly LantavoImageProClientSetting _clientSetting;

    /// <summary>
    /// The collapsed value of <see cref="UserInterfaceMode" /> property.
    /// </summary>
    private LantavoUserInterfaceMode _userInterfaceMode;

    /// <summary>
    /// The collapsed value of <see cref="ServerType" /> property.
    /// </summary>
    private LantavoServerType _serverType;

    /// <summary>
    /// The collapsed value of <see cref="IsAccountingVisible" /> property.
    /// </summary>
    private bool _isAccountingVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsCopiesVisible" /> property.
    /// </summary>
    private bool _isCopiesVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsExitTrayVisible" /> property.
    /// </summary>
    private bool _isExitTrayVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsFileHandlingVisible" /> property.
    /// </summary>
    private bool _isFileHandlingVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsFoldingPresetsVisible" /> property.
    /// </summary>
    private bool _isFoldingPresetsVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsHpglPresetsVisible" /> property.
    /// </summary>
    private bool _isHpglPresetsVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsIgnoreWastageVisible" /> property.
    /// </summary>
    private bool _isIgnoreWastageVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsPanesVisible" /> property.
    /// </summary>
    private bool _isPanesVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsFileFormatVisible" /> property.
    /// </summary>
    private bool _isFileFormatVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsInformationPaneVisible" /> property.
    /// </summary>
    private bool _isInformationPaneVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsPrinterStatusButtonVisible" /> property.
    /// </summary>
    private bool _isPrinterStatusButtonVisible;

    /// <summary>
    /// The collapsed value of <see cref="IsPrinterStatusButtonEnabled" /> property.
    /// </summary>
    private bool _isPrinterStatusButtonEnabled;

    /// <summary>
    /// The collapsed value of <see cref="IsScannerStatusButtonVisible" /> property.
    /// </summary>
    private bool _isScannerStatusButtonVisible;

    /// <summary>
    /// The collapsed value of <see cref="IsScannerStatusButtonEnabled" /> property.
    /// </summary>
    private bool _isScannerStatusButtonEnabled;

    /// <summary>
    /// The collapsed value of <see cref="IsJobCreatorOrderVisible" /> property.
    /// </summary>
    private bool _isJobCreatorOrderVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsJobHistoryActionsVisible" /> property.
    /// </summary>
    private bool _isJobHistoryActionsVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsJobMonitorActionsVisible" /> property.
    /// </summary>
    private bool _isJobMonitorActionsVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsJobMonitorOrderVisible" /> property.
    /// </summary>
    private bool _isJobMonitorOrderVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsLabelVisible" /> property.
    /// </summary>
    private bool _isLabelVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsManipulateVisible" /> property.
    /// </summary>
    private bool _isManipulateVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsMediaVisible" /> property.
    /// </summary>
    private bool _isMediaVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsServerConnectionControlVisible" /> property.
    /// </summary>
    private bool _isServerConnectionControlVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsMainTabBarVisible" /> property.
    /// </summary>
    private bool _isMainTabBarVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsNestingVisible" /> property.
    /// </summary>
    private bool _isNestingVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsOffsetVisible" /> property.
    /// </summary>
    private bool _isOffsetVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsOptionsVisible" /> property.
    /// </summary>
    private bool _isOptionsVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsPanelingVisible" /> property.
    /// </summary>
    private bool _isPanelingVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsPlacementVisible" /> property.
    /// </summary>
    private bool _isPlacementVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsPrintQualityPresetsVisible" /> property.
    /// </summary>
    private bool _isPrintQualityPresetsVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsPsPresetsVisible" /> property.
    /// </summary>
    private bool _isPsPresetsVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsRemoveWhiteBordersVisible" /> property.
    /// </summary>
    private bool _isRemoveWhiteBordersVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsScalingVisible" /> property.
    /// </summary>
    private bool _isScalingVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsScalingPresetsVisible" /> property.
    /// </summary>
    private bool _isScalingPresetsVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsSecurePrintingVisible" /> property.
    /// </summary>
    private bool _isSecurePrintingVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsSelectionVisible" /> property.
    /// </summary>
    private bool _isSelectionVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsSeparatorSheetVisible" /> property.
    /// </summary>
    private bool _isSeparatorSheetVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsStampPresetsVisible" /> property.
    /// </summary>
    private bool _isStampPresetsVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsSubmitVisible" /> property.
    /// </summary>
    private bool _isSubmitVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsTemplateVisible" /> property.
    /// </summary>
    private bool _isTemplateVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsViewerToolsVisible" /> property.
    /// </summary>
    private bool _isViewerToolsVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsScanTabVisible" /> property.
    /// </summary>
    private bool _isScanTabVisible;

    /// <summary>
    /// The collapsed value of <see cref="IsPrintTabVisible" /> property.
    /// </summary>
    private bool _isPrintTabVisible;

    /// <summary>
    /// The collapsed value of <see cref="IsCopyTabVisible" /> property.
    /// </summary>
    private bool _isCopyTabVisible;

    /// <summary>
    /// The collapsed value of <see cref="IsRenameTabVisible" /> property.
    /// </summary>
    private bool _isRenameTabVisible;

    /// <summary>
    /// The collapsed value of <see cref="IsHighResolutionPrintPreviewVisible" /> property.
    /// </summary>
    private bool _isHighResolutionPrintPreviewVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsHighResolutionScanPreviewVisible" /> property.
    /// </summary>
    private bool _isHighResolutionScanPreviewVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsHighResolutionCopyPreviewVisible" /> property.
    /// </summary>
    private bool _isHighResolutionCopyPreviewVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsHighResolutionRenamePreviewVisible" /> property.
    /// </summary>
    private bool _isHighResolutionRenamePreviewVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsPreviewPaneVisible" /> property.
    /// </summary>
    private bool _isPreviewPaneVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsRollPreviewVisible" /> property.
    /// </summary>
    private bool _isRollPreviewVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsBwPostProcessingVisible" /> property.
    /// </summary>
    private bool _isBwPostProcessingVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsBwScannerOptionsVisible" /> property.
    /// </summary>
    private bool _isBwScannerOptionsVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsCmykOptionsVisible" /> property.
    /// </summary>
    private bool _isCmykOptionsVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsGrayAdvancedVisible" /> property.
    /// </summary>
    private bool _isGrayAdvancedVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsBwPointVisible" /> property.
    /// </summary>
    private bool _isBwPointVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsSpecialFilterVisible" /> property.
    /// </summary>
    private bool _isSpecialFilterVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsLabColorAdjustVisible" /> property.
    /// </summary>
    private bool _isLabColorAdjustVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsLabOptionsVisible" /> property.
    /// </summary>
    private bool _isLabOptionsVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsProfileOptionsVisible" /> property.
    /// </summary>
    private bool _isProfileOptionsVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsLabColorExchangeVisible" /> property.
    /// </summary>
    private bool _isLabColorExchangeVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsRgbGammaCorrectionVisible" /> property.
    /// </summary>
    private bool _isRgbGammaCorrectionVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsRgbGrayCorrectionVisible" /> property.
    /// </summary>
    private bool _isRgbGrayCorrectionVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsSpyVisible" /> property.
    /// </summary>
    private bool _isSpyVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsAoiVisible" /> property.
    /// </summary>
    private bool _isAoiVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsNavigatorVisible" /> property.
    /// </summary>
    private bool _isNavigatorVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsColorSpaceVisible" /> property.
    /// </summary>
    private bool _isColorSpaceVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsDeskewVisible" /> property.
    /// </summary>
    private bool _isDeskewVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsFormatVisible" /> property.
    /// </summary>
    private bool _isFormatVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsOriginalSettingsVisible" /> property.
    /// </summary>
    private bool _isOriginalSettingsVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsFileSettingsVisible" /> property.
    /// </summary>
    private bool _isFileSettingsVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsScanQualityPresetsVisible" /> property.
    /// </summary>
    private bool _isScanQualityPresetsVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsMarginsVisible" /> property.
    /// </summary>
    private bool _isMarginsVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsMediaSizeVisible" /> property.
    /// </summary>
    private bool _isMediaSizeVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsCutModeVisible" /> property.
    /// </summary>
    private bool _isCutModeVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsResolutionVisible" /> property.
    /// </summary>
    private bool _isResolutionVisible = false;

    /// <summary>
    /// The collapsed value of <see cref="IsJobQueuePaneVisible" /> property.
    /// </summary>
    private bool _isJobQueuePaneVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsJobHistoryPaneVisible" /> property.
    /// </summary>
    private bool _isJobHistoryPaneVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsJobCreatorPaneVisible" /> property.
    /// </summary>
    private bool _isJobCreatorPaneVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsPrinterStatusPaneVisible" /> property.
    /// </summary>
    private bool _isPrinterStatusPaneVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsScannerStatusPaneVisible" /> property.
    /// </summary>
    private bool _isScannerStatusPaneVisible = true;

    /// <summary>
    /// The collapsed value of <see cref="IsScanPossible" /> property.
    /// </summary>
    private bool _isScanPossible;

    /// <summary>
    /// The collapsed value of <see cref="IsPrintPossible" /> property.
    /// </summary>
    private bool _isPrintPossible;

    /// <summary>
    /// The collapsed value of <see cref="IsCopyPossible" /> property.
    /// </summary>
    private bool _isCopyPossible;

    /// <summary>
    /// The collapsed value of <see cref="IsRenamePossible" /> property.
    /// </summary>
    private bool _isRenamePossible;

    /// <summary>
    /// The collapsed value of <see cref="IsScanCopyPrintSelectionPossible" /> property.
    /// </summary>
    private bool _isScanCopyPrintSelectionPossible;

    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="LantavoImageProUiViewModel" /> class.
    /// </summary>
    /// <param name="providers">
    /// The providers.
    /// </param>
    /// <param name="scannerController">
    /// The scanner controller.
    /// </param>
    /// <param name="clientSettingController">
    /// The client setting controller.
    /// </param>
    public LantavoImageProUiViewModel(
      ILantavoProviders providers, 
      ILantavoScannerController scannerController, 
      ILantavoClientSettingController<LantavoImageProClientSetting> clientSettingController)
      : base(providers)
    {
      // The two dependencies are checked before anything is subscribed, so a failed construction
      // leaves no handler attached to the scanner controller or to the client setting.
      if (scannerController == null)
      {
        throw new ArgumentNullException("scannerController");
      }

      if (clientSettingController == null)
      {
        throw new ArgumentNullException("clientSettingController");
      }

      this._scannerController = scannerController;
      // Subscribe before reading the initial state, so that a scanner change after this point is
      // still seen.
      this._scannerController.PropertyChanged += this.ScannerController_PropertyChanged;

      // possibility depends on scanner availability
      this._isScanPossible = this._scannerController.ActiveScanner != null;

      // the pc driver is always available
      this._isPrintPossible = true;

      // according to the panel help string
      this._isCopyPossible = this._isScanPossible && this._isPrintPossible;

      // This handler is attached to the shared client setting object, so Cleanup has to detach it
      // again. Otherwise the setting keeps this instance reachable and still calls into it.
      this._clientSetting = clientSettingController.ClientSetting;
      this._clientSetting.PropertyChanged += this.ClientSetting_PropertyChanged;

      this._userInterfaceMode = this._clientSetting.UserInterfaceMode;

      this._isRenamePossible = this._clientSetting.IsRenamePossible;

      // At this point _serverType still holds its default value, so the left side of this trace is
      // never a value that has actually been received.
      LantavoTracer.TraceInfo("ServerType: {0} -> {1}", this._serverType, this._scannerController.ServerType);
      // The field is written directly rather than through ServerType. No ServerType change is
      // raised, and AdjustServerTypeRelatedProperties is called explicitly further down instead.
      this._serverType = this._scannerController.ServerType;

      // This is attached only after the fields above were set directly, so the initial values do
      // not trigger the change cascade. From here on, setting a property through its setter does
      // trigger it.
      this.PropertyChanged += this.This_PropertyChanged;

      // Must run before CalculateIsScanCopyPrintSelectionPossible, because it can change
      // IsPrintPossible, and the count of possibilities depends on it. For IsOnly and ImageClient,
      // printing becomes impossible here, even though it was set to true above.
      this.AdjustServerTypeRelatedProperties();

      // Also chooses the initially visible tab through UpdateTabVisibility, because all tab flags
      // start out false.
      this.CalculateIsScanCopyPrintSelectionPossible();

      // Both handlers share the name HandleMessageObject. The message type argument picks the
      // overload.
      Messenger.Default.Register<LantavoJobOpenedMessageObject>(this, this.HandleMessageObject);
      Messenger.Default.Register<LantavoEnhancedPreviewVisibilityMessageObject>(this, this.HandleMessageObject);
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets the user interface mode.
    /// </summary>
    public LantavoUserInterfaceMode UserInterfaceMode
    {
      get
      {
        return this._userInterfaceMode;
      }

      private set
      {
        // The equality check keeps bindings from refreshing when the setting raises a change with
        // the same value.
        if (this._userInterfaceMode == value)
        {
          return;
        }

        this._userInterfaceMode = value;
        this.RaisePropertyChanged(UserInterfaceModePropertyName);
      }
    }

    /// <summary>
    /// Gets the server type.
    /// </summary>
    public LantavoServerType ServerType
    {
      get
      {
        return this._serverType;
      }

      private set
      {
        // Assigning the current value raises nothing, so AdjustServerTypeRelatedProperties runs
        // only on a real change. ReassignServerType relies on this rule by going through a
        // different value first.
        if (this._serverType != value)
        {
          this._serverType = value;
          this.RaisePropertyChanged(ServerTypePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether accounting is visible.
    /// </summary>
    public bool IsAccountingVisible
    {
      get
      {
        return this._isAccountingVisible;
      }

      set
      {
        if (value != this._isAccountingVisible)
        {
          this._isAccountingVisible = value;
          this.RaisePropertyChanged(IsAccountingVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether copies are visible.
    /// </summary>
    public bool IsCopiesVisible
    {
      get
      {
        return this._isCopiesVisible;
      }

      set
      {
        if (value != this._isCopiesVisible)
        {
          this._isCopiesVisible = value;
          this.RaisePropertyChanged(IsCopiesVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the exit tray is visible.
    /// </summary>
    public bool IsExitTrayVisible
    {
      get
      {
        return this._isExitTrayVisible;
      }

      set
      {
        if (value != this._isExitTrayVisible)
        {
          this._isExitTrayVisible = value;
          this.RaisePropertyChanged(IsExitTrayVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether file handling is visible.
    /// </summary>
    public bool IsFileHandlingVisible
    {
      get
      {
        return this._isFileHandlingVisible;
      }

      set
      {
        if (value != this._isFileHandlingVisible)
        {
          this._isFileHandlingVisible = value;
          this.RaisePropertyChanged(IsFileHandlingVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether folding presets are visible.
    /// </summary>
    public bool IsFoldingPresetsVisible
    {
      get
      {
        return this._isFoldingPresetsVisible;
      }

      set
      {
        if (value != this._isFoldingPresetsVisible)
        {
          this._isFoldingPresetsVisible = value;
          this.RaisePropertyChanged(IsFoldingPresetsVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether HPGL presets are visible.
    /// </summary>
    public bool IsHpglPresetsVisible
    {
      get
      {
        return this._isHpglPresetsVisible;
      }

      set
      {
        if (value != this._isHpglPresetsVisible)
        {
          this._isHpglPresetsVisible = value;
          this.RaisePropertyChanged(IsHpglPresetsVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether ignore wastage is visible.
    /// </summary>
    public bool IsIgnoreWastageVisible
    {
      get
      {
        return this._isIgnoreWastageVisible;
      }

      set
      {
        if (value != this._isIgnoreWastageVisible)
        {
          this._isIgnoreWastageVisible = value;
          this.RaisePropertyChanged(IsIgnoreWastageVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the panes are visible.
    /// </summary>
    public bool IsPanesVisible
    {
      get
      {
        return this._isPanesVisible;
      }

      set
      {
        if (value != this._isPanesVisible)
        {
          this._isPanesVisible = value;
          this.RaisePropertyChanged(IsPanesVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the file format is visible.
    /// </summary>
    public bool IsFileFormatVisible
    {
      get
      {
        return this._isFileFormatVisible;
      }

      set
      {
        if (value != this._isFileFormatVisible)
        {
          this._isFileFormatVisible = value;
          this.RaisePropertyChanged(IsFileFormatVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the information pane is visible.
    /// </summary>
    public bool IsInformationPaneVisible
    {
      get
      {
        return this._isInformationPaneVisible;
      }

      set
      {
        if (value != this._isInformationPaneVisible)
        {
          this._isInformationPaneVisible = value;
          this.RaisePropertyChanged(IsInformationPaneVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the printer status button is visible.
    /// </summary>
    public bool IsPrinterStatusButtonVisible
    {
      get
      {
        return this._isPrinterStatusButtonVisible;
      }

      set
      {
        if (value != this._isPrinterStatusButtonVisible)
        {
          this._isPrinterStatusButtonVisible = value;
          this.RaisePropertyChanged(IsPrinterStatusButtonVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether the printer status button is enabled.
    /// </summary>
    public bool IsPrinterStatusButtonEnabled
    {
      get
      {
        return this._isPrinterStatusButtonEnabled;
      }

      private set
      {
        if (value != this._isPrinterStatusButtonEnabled)
        {
          this._isPrinterStatusButtonEnabled = value;
          this.RaisePropertyChanged(IsPrinterStatusButtonEnabledPropertyName);
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether the scanner status button is visible.
    /// </summary>
    public bool IsScannerStatusButtonVisible
    {
      get
      {
        return this._isScannerStatusButtonVisible;
      }

      private set
      {
        if (value != this._isScannerStatusButtonVisible)
        {
          this._isScannerStatusButtonVisible = value;
          this.RaisePropertyChanged(IsScannerStatusButtonVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether the scanner status button is enabled.
    /// </summary>
    public bool IsScannerStatusButtonEnabled
    {
      get
      {
        return this._isScannerStatusButtonEnabled;
      }

      private set
      {
        if (value != this._isScannerStatusButtonEnabled)
        {
          this._isScannerStatusButtonEnabled = value;
          this.RaisePropertyChanged(IsScannerStatusButtonEnabledPropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the job creator order is visible.
    /// </summary>
    public bool IsJobCreatorOrderVisible
    {
      get
      {
        return this._isJobCreatorOrderVisible;
      }

      set
      {
        if (value != this._isJobCreatorOrderVisible)
        {
          this._isJobCreatorOrderVisible = value;
          this.RaisePropertyChanged(IsJobCreatorOrderVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the job history actions are visible.
    /// </summary>
    public bool IsJobHistoryActionsVisible
    {
      get
      {
        return this._isJobHistoryActionsVisible;
      }

      set
      {
        if (value != this._isJobHistoryActionsVisible)
        {
          this._isJobHistoryActionsVisible = value;
          this.RaisePropertyChanged(IsJobHistoryActionsVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the job monitor actions are visible.
    /// </summary>
    public bool IsJobMonitorActionsVisible
    {
      get
      {
        return this._isJobMonitorActionsVisible;
      }

      set
      {
        if (value != this._isJobMonitorActionsVisible)
        {
          this._isJobMonitorActionsVisible = value;
          this.RaisePropertyChanged(IsJobMonitorActionsVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the job monitor order is visible.
    /// </summary>
    public bool IsJobMonitorOrderVisible
    {
      get
      {
        return this._isJobMonitorOrderVisible;
      }

      set
      {
        if (value != this._isJobMonitorOrderVisible)
        {
          this._isJobMonitorOrderVisible = value;
          this.RaisePropertyChanged(IsJobMonitorOrderVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the label is visible.
    /// </summary>
    public bool IsLabelVisible
    {
      get
      {
        return this._isLabelVisible;
      }

      set
      {
        if (value != this._isLabelVisible)
        {
          this._isLabelVisible = value;
          this.RaisePropertyChanged(IsLabelVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether manipulate is visible.
    /// </summary>
    public bool IsManipulateVisible
    {
      get
      {
        return this._isManipulateVisible;
      }

      set
      {
        if (value != this._isManipulateVisible)
        {
          this._isManipulateVisible = value;
          this.RaisePropertyChanged(IsManipulateVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether media is visible.
    /// </summary>
    public bool IsMediaVisible
    {
      get
      {
        return this._isMediaVisible;
      }

      set
      {
        if (value != this._isMediaVisible)
        {
          this._isMediaVisible = value;
          this.RaisePropertyChanged(IsMediaVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the server connection control is visible.
    /// </summary>
    public bool IsServerConnectionControlVisible
    {
      get
      {
        return this._isServerConnectionControlVisible;
      }

      set
      {
        if (value != this._isServerConnectionControlVisible)
        {
          this._isServerConnectionControlVisible = value;
          this.RaisePropertyChanged(IsServerConnectionControlVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the main tab bar is visible.
    /// </summary>
    public bool IsMainTabBarVisible
    {
      get
      {
        return this._isMainTabBarVisible;
      }

      set
      {
        if (value != this._isMainTabBarVisible)
        {
          this._isMainTabBarVisible = value;
          this.RaisePropertyChanged(IsMainTabBarVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether nesting is visible.
    /// </summary>
    public bool IsNestingVisible
    {
      get
      {
        return this._isNestingVisible;
      }

      set
      {
        if (value != this._isNestingVisible)
        {
          this._isNestingVisible = value;
          this.RaisePropertyChanged(IsNestingVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the offset is visible.
    /// </summary>
    public bool IsOffsetVisible
    {
      get
      {
        return this._isOffsetVisible;
      }

      set
      {
        if (value != this._isOffsetVisible)
        {
          this._isOffsetVisible = value;
          this.RaisePropertyChanged(IsOffsetVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the options are visible.
    /// </summary>
    public bool IsOptionsVisible
    {
      get
      {
        return this._isOptionsVisible;
      }

      set
      {
        if (value != this._isOptionsVisible)
        {
          this._isOptionsVisible = value;
          this.RaisePropertyChanged(IsOptionsVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether paneling is visible.
    /// </summary>
    public bool IsPanelingVisible
    {
      get
      {
        return this._isPanelingVisible;
      }

      set
      {
        if (value != this._isPanelingVisible)
        {
          this._isPanelingVisible = value;
          this.RaisePropertyChanged(IsPanelingVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether placement is visible.
    /// </summary>
    public bool IsPlacementVisible
    {
      get
      {
        return this._isPlacementVisible;
      }

      set
      {
        if (value != this._isPlacementVisible)
        {
          this._isPlacementVisible = value;
          this.RaisePropertyChanged(IsPlacementVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether print quality presets are visible.
    /// </summary>
    public bool IsPrintQualityPresetsVisible
    {
      get
      {
        return this._isPrintQualityPresetsVisible;
      }

      set
      {
        if (value != this._isPrintQualityPresetsVisible)
        {
          this._isPrintQualityPresetsVisible = value;
          this.RaisePropertyChanged(IsPrintQualityPresetsVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether PS presets are visible.
    /// </summary>
    public bool IsPsPresetsVisible
    {
      get
      {
        return this._isPsPresetsVisible;
      }

      set
      {
        if (value != this._isPsPresetsVisible)
        {
          this._isPsPresetsVisible = value;
          this.RaisePropertyChanged(IsPsPresetsVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether remove white borders is visible.
    /// </summary>
    public bool IsRemoveWhiteBordersVisible
    {
      get
      {
        return this._isRemoveWhiteBordersVisible;
      }

      set
      {
        if (value != this._isRemoveWhiteBordersVisible)
        {
          this._isRemoveWhiteBordersVisible = value;
          this.RaisePropertyChanged(IsRemoveWhiteBordersVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether scaling is visible.
    /// </summary>
    public bool IsScalingVisible
    {
      get
      {
        return this._isScalingVisible;
      }

      set
      {
        if (value != this._isScalingVisible)
        {
          this._isScalingVisible = value;
          this.RaisePropertyChanged(IsScalingVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether scaling presets are visible.
    /// </summary>
    public bool IsScalingPresetsVisible
    {
      get
      {
        return this._isScalingPresetsVisible;
      }

      set
      {
        if (value != this._isScalingPresetsVisible)
        {
          this._isScalingPresetsVisible = value;
          this.RaisePropertyChanged(IsScalingPresetsVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether secure printing is visible.
    /// </summary>
    public bool IsSecurePrintingVisible
    {
      get
      {
        return this._isSecurePrintingVisible;
      }

      set
      {
        if (value != this._isSecurePrintingVisible)
        {
          this._isSecurePrintingVisible = value;
          this.RaisePropertyChanged(IsSecurePrintingVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the selection is visible.
    /// </summary>
    public bool IsSelectionVisible
    {
      get
      {
        return this._isSelectionVisible;
      }

      set
      {
        if (value != this._isSelectionVisible)
        {
          this._isSelectionVisible = value;
          this.RaisePropertyChanged(IsSelectionVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the separator sheet is visible.
    /// </summary>
    public bool IsSeparatorSheetVisible
    {
      get
      {
        return this._isSeparatorSheetVisible;
      }

      set
      {
        if (value != this._isSeparatorSheetVisible)
        {
          this._isSeparatorSheetVisible = value;
          this.RaisePropertyChanged(IsSeparatorSheetVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether stamp presets are visible.
    /// </summary>
    public bool IsStampPresetsVisible
    {
      get
      {
        return this._isStampPresetsVisible;
      }

      set
      {
        if (value != this._isStampPresetsVisible)
        {
          this._isStampPresetsVisible = value;
          this.RaisePropertyChanged(IsStampPresetsVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether submit is visible.
    /// </summary>
    public bool IsSubmitVisible
    {
      get
      {
        return this._isSubmitVisible;
      }

      set
      {
        if (value != this._isSubmitVisible)
        {
          this._isSubmitVisible = value;
          this.RaisePropertyChanged(IsSubmitVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the template is visible.
    /// </summary>
    public bool IsTemplateVisible
    {
      get
      {
        return this._isTemplateVisible;
      }

      set
      {
        if (value != this._isTemplateVisible)
        {
          this._isTemplateVisible = value;
          this.RaisePropertyChanged(IsTemplateVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the viewer tools are visible.
    /// </summary>
    public bool IsViewerToolsVisible
    {
      get
      {
        return this._isViewerToolsVisible;
      }

      set
      {
        if (value != this._isViewerToolsVisible)
        {
          this._isViewerToolsVisible = value;
          this.RaisePropertyChanged(IsViewerToolsVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the scan tab is visible.
    /// </summary>
    public bool IsScanTabVisible
    {
      get
      {
        return this._isScanTabVisible;
      }

      set
      {
        if (value != this._isScanTabVisible)
        {
          this._isScanTabVisible = value;
          this.RaisePropertyChanged(IsScanTabVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the print tab is visible.
    /// </summary>
    public bool IsPrintTabVisible
    {
      get
      {
        return this._isPrintTabVisible;
      }

      set
      {
        if (value != this._isPrintTabVisible)
        {
          this._isPrintTabVisible = value;
          this.RaisePropertyChanged(IsPrintTabVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the copy tab is visible.
    /// </summary>
    public bool IsCopyTabVisible
    {
      get
      {
        return this._isCopyTabVisible;
      }

      set
      {
        if (value != this._isCopyTabVisible)
        {
          this._isCopyTabVisible = value;
          this.RaisePropertyChanged(IsCopyTabVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the rename tab is visible.
    /// </summary>
    public bool IsRenameTabVisible
    {
      get
      {
        return this._isRenameTabVisible;
      }

      set
      {
        if (value != this._isRenameTabVisible)
        {
          this._isRenameTabVisible = value;
          this.RaisePropertyChanged(IsRenameTabVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the high resolution print preview is visible.
    /// </summary>
    public bool IsHighResolutionPrintPreviewVisible
    {
      get
      {
        return this._isHighResolutionPrintPreviewVisible;
      }

      set
      {
        if (this._isHighResolutionPrintPreviewVisible == value)
        {
          return;
        }

        this._isHighResolutionPrintPreviewVisible = value;
        this.RaisePropertyChanged(IsHighResolutionPrintPreviewVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the high resolution scan preview is visible.
    /// </summary>
    public bool IsHighResolutionScanPreviewVisible
    {
      get
      {
        return this._isHighResolutionScanPreviewVisible;
      }

      set
      {
        if (this._isHighResolutionScanPreviewVisible == value)
        {
          return;
        }

        this._isHighResolutionScanPreviewVisible = value;
        this.RaisePropertyChanged(IsHighResolutionScanPreviewVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the high resolution copy preview is visible.
    /// </summary>
    public bool IsHighResolutionCopyPreviewVisible
    {
      get
      {
        return this._isHighResolutionCopyPreviewVisible;
      }

      set
      {
        if (this._isHighResolutionCopyPreviewVisible == value)
        {
          return;
        }

        this._isHighResolutionCopyPreviewVisible = value;
        this.RaisePropertyChanged(IsHighResolutionCopyPreviewVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the high resolution rename preview is visible.
    /// </summary>
    public bool IsHighResolutionRenamePreviewVisible
    {
      get
      {
        return this._isHighResolutionRenamePreviewVisible;
      }

      set
      {
        if (this._isHighResolutionRenamePreviewVisible == value)
        {
          return;
        }

        this._isHighResolutionRenamePreviewVisible = value;
        this.RaisePropertyChanged(IsHighResolutionRenamePreviewVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the preview pane is visible.
    /// </summary>
    public bool IsPreviewPaneVisible
    {
      get
      {
        return this._isPreviewPaneVisible;
      }

      set
      {
        if (this._isPreviewPaneVisible == value)
        {
          return;
        }

        this._isPreviewPaneVisible = value;
        this.RaisePropertyChanged(IsPreviewPaneVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the roll preview is visible.
    /// </summary>
    public bool IsRollPreviewVisible
    {
      get
      {
        return this._isRollPreviewVisible;
      }

      set
      {
        if (this._isRollPreviewVisible != value)
        {
          this._isRollPreviewVisible = value;
          this.RaisePropertyChanged(IsRollPreviewVisiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the black and white post processing is visible.
    /// </summary>
    public bool IsBwPostProcessingVisible
    {
      get
      {
        return this._isBwPostProcessingVisible;
      }

      set
      {
        if (this._isBwPostProcessingVisible == value)
        {
          return;
        }

        this._isBwPostProcessingVisible = value;
        this.RaisePropertyChanged(IsBwPostProcessingVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the black and white scanner options are visible.
    /// </summary>
    public bool IsBwScannerOptionsVisible
    {
      get
      {
        return this._isBwScannerOptionsVisible;
      }

      set
      {
        if (this._isBwScannerOptionsVisible == value)
        {
          return;
        }

        this._isBwScannerOptionsVisible = value;
        this.RaisePropertyChanged(IsBwScannerOptionsVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the CMYK options are visible.
    /// </summary>
    public bool IsCmykOptionsVisible
    {
      get
      {
        return this._isCmykOptionsVisible;
      }

      set
      {
        if (this._isCmykOptionsVisible == value)
        {
          return;
        }

        this._isCmykOptionsVisible = value;
        this.RaisePropertyChanged(IsCmykOptionsVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the advanced gray settings are visible.
    /// </summary>
    public bool IsGrayAdvancedVisible
    {
      get
      {
        return this._isGrayAdvancedVisible;
      }

      set
      {
        if (this._isGrayAdvancedVisible == value)
        {
          return;
        }

        this._isGrayAdvancedVisible = value;
        this.RaisePropertyChanged(IsGrayAdvancedVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the black and white point is visible.
    /// </summary>
    public bool IsBwPointVisible
    {
      get
      {
        return this._isBwPointVisible;
      }

      set
      {
        if (this._isBwPointVisible == value)
        {
          return;
        }

        this._isBwPointVisible = value;
        this.RaisePropertyChanged(IsBwPointVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the special filter is visible.
    /// </summary>
    public bool IsSpecialFilterVisible
    {
      get
      {
        return this._isSpecialFilterVisible;
      }

      set
      {
        if (this._isSpecialFilterVisible == value)
        {
          return;
        }

        this._isSpecialFilterVisible = value;
        this.RaisePropertyChanged(IsSpecialFilterVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the Lab color adjustment is visible.
    /// </summary>
    public bool IsLabColorAdjustVisible
    {
      get
      {
        return this._isLabColorAdjustVisible;
      }

      set
      {
        if (this._isLabColorAdjustVisible == value)
        {
          return;
        }

        this._isLabColorAdjustVisible = value;
        this.RaisePropertyChanged(IsLabColorAdjustVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the Lab options are visible.
    /// </summary>
    public bool IsLabOptionsVisible
    {
      get
      {
        return this._isLabOptionsVisible;
      }

      set
      {
        if (this._isLabOptionsVisible == value)
        {
          return;
        }

        this._isLabOptionsVisible = value;
        this.RaisePropertyChanged(IsLabOptionsVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the profile options are visible.
    /// </summary>
    public bool IsProfileOptionsVisible
    {
      get
      {
        return this._isProfileOptionsVisible;
      }

      set
      {
        if (this._isProfileOptionsVisible == value)
        {
          return;
        }

        this._isProfileOptionsVisible = value;
        this.RaisePropertyChanged(IsProfileOptionsVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the Lab color exchange is visible.
    /// </summary>
    public bool IsLabColorExchangeVisible
    {
      get
      {
        return this._isLabColorExchangeVisible;
      }

      set
      {
        if (this._isLabColorExchangeVisible == value)
        {
          return;
        }

        this._isLabColorExchangeVisible = value;
        this.RaisePropertyChanged(IsLabColorExchangeVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the RGB gamma correction is visible.
    /// </summary>
    public bool IsRgbGammaCorrectionVisible
    {
      get
      {
        return this._isRgbGammaCorrectionVisible;
      }

      set
      {
        if (this._isRgbGammaCorrectionVisible == value)
        {
          return;
        }

        this._isRgbGammaCorrectionVisible = value;
        this.RaisePropertyChanged(IsRgbGammaCorrectionVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the RGB gray correction is visible.
    /// </summary>
    public bool IsRgbGrayCorrectionVisible
    {
      get
      {
        return this._isRgbGrayCorrectionVisible;
      }

      set
      {
        if (this._isRgbGrayCorrectionVisible == value)
        {
          return;
        }

        this._isRgbGrayCorrectionVisible = value;
        this.RaisePropertyChanged(IsRgbGrayCorrectionVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the spy is visible.
    /// </summary>
    public bool IsSpyVisible
    {
      get
      {
        return this._isSpyVisible;
      }

      set
      {
        if (this._isSpyVisible == value)
        {
          return;
        }

        this._isSpyVisible = value;
        this.RaisePropertyChanged(IsSpyVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the area of interest is visible.
    /// </summary>
    public bool IsAoiVisible
    {
      get
      {
        return this._isAoiVisible;
      }

      set
      {
        if (this._isAoiVisible == value)
        {
          return;
        }

        this._isAoiVisible = value;
        this.RaisePropertyChanged(IsAoiVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the navigator is visible.
    /// </summary>
    public bool IsNavigatorVisible
    {
      get
      {
        return this._isNavigatorVisible;
      }

      set
      {
        if (this._isNavigatorVisible == value)
        {
          return;
        }

        this._isNavigatorVisible = value;
        this.RaisePropertyChanged(IsNavigatorVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the color space is visible.
    /// </summary>
    public bool IsColorSpaceVisible
    {
      get
      {
        return this._isColorSpaceVisible;
      }

      set
      {
        if (this._isColorSpaceVisible == value)
        {
          return;
        }

        this._isColorSpaceVisible = value;
        this.RaisePropertyChanged(IsColorSpaceVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether deskew is visible.
    /// </summary>
    public bool IsDeskewVisible
    {
      get
      {
        return this._isDeskewVisible;
      }

      set
      {
        if (this._isDeskewVisible == value)
        {
          return;
        }

        this._isDeskewVisible = value;
        this.RaisePropertyChanged(IsDeskewVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the format is visible.
    /// </summary>
    public bool IsFormatVisible
    {
      get
      {
        return this._isFormatVisible;
      }

      set
      {
        if (this._isFormatVisible == value)
        {
          return;
        }

        this._isFormatVisible = value;
        this.RaisePropertyChanged(IsFormatVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the original settings are visible.
    /// </summary>
    public bool IsOriginalSettingsVisible
    {
      get
      {
        return this._isOriginalSettingsVisible;
      }

      set
      {
        if (this._isOriginalSettingsVisible == value)
        {
          return;
        }

        this._isOriginalSettingsVisible = value;
        this.RaisePropertyChanged(IsOriginalSettingsVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the file settings are visible.
    /// </summary>
    public bool IsFileSettingsVisible
    {
      get
      {
        return this._isFileSettingsVisible;
      }

      set
      {
        if (this._isFileSettingsVisible == value)
        {
          return;
        }

        this._isFileSettingsVisible = value;
        this.RaisePropertyChanged(IsFileSettingsVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether scan quality presets are visible.
    /// </summary>
    public bool IsScanQualityPresetsVisible
    {
      get
      {
        return this._isScanQualityPresetsVisible;
      }

      set
      {
        if (this._isScanQualityPresetsVisible == value)
        {
          return;
        }

        this._isScanQualityPresetsVisible = value;
        this.RaisePropertyChanged(IsScanQualityPresetsVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the margins are visible.
    /// </summary>
    public bool IsMarginsVisible
    {
      get
      {
        return this._isMarginsVisible;
      }

      set
      {
        if (this._isMarginsVisible == value)
        {
          return;
        }

        this._isMarginsVisible = value;
        this.RaisePropertyChanged(IsMarginsVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the media size is visible.
    /// </summary>
    public bool IsMediaSizeVisible
    {
      get
      {
        return this._isMediaSizeVisible;
      }

      set
      {
        if (this._isMediaSizeVisible == value)
        {
          return;
        }

        this._isMediaSizeVisible = value;
        this.RaisePropertyChanged(IsMediaSizeVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the cut mode is visible.
    /// </summary>
    public bool IsCutModeVisible
    {
      get
      {
        return this._isCutModeVisible;
      }

      set
      {
        if (this._isCutModeVisible == value)
        {
          return;
        }

        this._isCutModeVisible = value;
        this.RaisePropertyChanged(IsCutModeVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the resolution is visible.
    /// </summary>
    public bool IsResolutionVisible
    {
      get
      {
        return this._isResolutionVisible;
      }

      set
      {
        if (this._isResolutionVisible == value)
        {
          return;
        }

        this._isResolutionVisible = value;
        this.RaisePropertyChanged(IsResolutionVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the job queue pane is visible.
    /// </summary>
    public bool IsJobQueuePaneVisible
    {
      get
      {
        return this._isJobQueuePaneVisible;
      }

      set
      {
        if (this._isJobQueuePaneVisible == value)
        {
          return;
        }

        this._isJobQueuePaneVisible = value;
        this.RaisePropertyChanged(IsJobQueuePaneVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the job history pane is visible.
    /// </summary>
    public bool IsJobHistoryPaneVisible
    {
      get
      {
        return this._isJobHistoryPaneVisible;
      }

      set
      {
        if (this._isJobHistoryPaneVisible == value)
        {
          return;
        }

        this._isJobHistoryPaneVisible = value;
        this.RaisePropertyChanged(IsJobHistoryPaneVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the job creator pane is visible.
    /// </summary>
    public bool IsJobCreatorPaneVisible
    {
      get
      {
        return this._isJobCreatorPaneVisible;
      }

      set
      {
        if (this._isJobCreatorPaneVisible == value)
        {
          return;
        }

        this._isJobCreatorPaneVisible = value;
        this.RaisePropertyChanged(IsJobCreatorPaneVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the printer status pane is visible.
    /// </summary>
    public bool IsPrinterStatusPaneVisible
    {
      get
      {
        return this._isPrinterStatusPaneVisible;
      }

      set
      {
        if (this._isPrinterStatusPaneVisible == value)
        {
          return;
        }

        this._isPrinterStatusPaneVisible = value;
        this.RaisePropertyChanged(IsPrinterStatusPaneVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the scanner status pane is visible.
    /// </summary>
    public bool IsScannerStatusPaneVisible
    {
      get
      {
        return this._isScannerStatusPaneVisible;
      }

      set
      {
        if (this._isScannerStatusPaneVisible == value)
        {
          return;
        }

        this._isScannerStatusPaneVisible = value;
        this.RaisePropertyChanged(IsScannerStatusPaneVisiblePropertyName);
      }
    }

    /// <summary>
    /// Gets a value indicating whether scanning is possible.
    /// </summary>
    public bool IsScanPossible
    {
      get
      {
        return this._isScanPossible;
      }

      private set
      {
        // A real change raises the notification, and This_PropertyChanged then recomputes
        // IsCopyPossible, the selection count and the server-type related buttons.
        if (value != this._isScanPossible)
        {
          this._isScanPossible = value;
          this.RaisePropertyChanged(IsScanPossiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether printing is possible.
    /// </summary>
    public bool IsPrintPossible
    {
      get
      {
        return this._isPrintPossible;
      }

      private set
      {
        // A real change makes This_PropertyChanged recompute IsCopyPossible and the selection
        // count. AdjustServerTypeRelatedProperties sets this value, so it can cascade back into
        // the count calculation.
        if (value != this._isPrintPossible)
        {
          this._isPrintPossible = value;
          this.RaisePropertyChanged(IsPrintPossiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether copying is possible.
    /// </summary>
    public bool IsCopyPossible
    {
      get
      {
        return this._isCopyPossible;
      }

      private set
      {
        // The comparison is what ends the recursion when IsCopyPossible is recalculated from
        // within its own change cascade.
        if (value != this._isCopyPossible)
        {
          this._isCopyPossible = value;
          this.RaisePropertyChanged(IsCopyPossiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether renaming is possible.
    /// </summary>
    public bool IsRenamePossible
    {
      get
      {
        return this._isRenamePossible;
      }

      private set
      {
        if (value != this._isRenamePossible)
        {
          this._isRenamePossible = value;
          this.RaisePropertyChanged(IsRenamePossiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether more than one of scan, copy, print and rename is possible.
    /// </summary>
    public bool IsScanCopyPrintSelectionPossible
    {
      get
      {
        return this._isScanCopyPrintSelectionPossible;
      }

      private set
      {
        // Only the flag is stored and announced here. The tab visibility follows from
        // CalculateIsScanCopyPrintSelectionPossible, not from this setter.
        if (value != this._isScanCopyPrintSelectionPossible)
        {
          this._isScanCopyPrintSelectionPossible = value;
          this.RaisePropertyChanged(IsScanCopyPrintSelectionPossiblePropertyName);
        }
      }
    }

    #endregion

    #region Handled messages

    /// <summary>
    /// Reacts to enhanced preview visibility change messages.
    /// </summary>
    /// <param name="obj">
    /// The message object.
    /// </param>
    private void HandleMessageObject(LantavoEnhancedPreviewVisibilityMessageObject obj)
    {
      // The exception is traced and swallowed, so a failure here does not propagate back into the
      // messenger's send loop.
      try
      {
        // The specifier is compared as an exact, case-sensitive string. Any other spelling falls
        // through to the default branch, is traced, and changes no flag.
        switch (obj.PreviewSpecifier)
        {
          case "Print":
            this.IsHighResolutionPrintPreviewVisible = obj.PreviewVisible;
            break;
          case "Scan":
            this.IsHighResolutionScanPreviewVisible = obj.PreviewVisible;
            break;
          case "Copy":
            this.IsHighResolutionCopyPreviewVisible = obj.PreviewVisible;
            break;
          case "Rename":
            this.IsHighResolutionRenamePreviewVisible = obj.PreviewVisible;
            break;
          default:
            LantavoTracer.TraceError("Unknown {0} '{1}'.", "PreviewSpecifier", obj.PreviewSpecifier);
            break;
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    /// <summary>
    /// Reacts to job open messages.
    /// </summary>
    /// <param name="obj">
    /// The message object.
    /// </param>
    private void HandleMessageObject(LantavoJobOpenedMessageObject obj)
    {
      try
      {
        // Print and ImprovedNest jobs both open on the print tab. This branch is checked first, so
        // a job type that also has the Copy flag goes to the print tab.
        if (obj.JobType.HasAny(LantavoJobTypes.Print | LantavoJobTypes.ImprovedNest))
        {
          // The other tabs are cleared before the target tab is set. Listeners therefore never see
          // two tabs visible at once, only briefly none.
          this.IsScanTabVisible = false;
          this.IsCopyTabVisible = false;
          this.IsRenameTabVisible = false;
          this.IsPrintTabVisible = true;
        }
        else if (obj.JobType.HasAny(LantavoJobTypes.Copy))
        {
          this.IsScanTabVisible = false;
          this.IsRenameTabVisible = false;
          this.IsPrintTabVisible = false;
          this.IsCopyTabVisible = true;
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Reacts to property changes in this.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The event data.
    /// </param>
    private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Exceptions from the cascade are traced here, so a failure does not propagate back through
      // RaisePropertyChanged into the setter that caused it.
      try
      {
        switch (e.PropertyName)
        {
          // A change in scanner availability affects copy, the count of possibilities and the
          // status buttons. The buttons are set in AdjustServerTypeRelatedProperties, which reads
          // IsScanPossible.
          case IsScanPossiblePropertyName:
            // Copy needs both a scanner and printing, so the value is derived again here. Its
            // setter raises a further change only if the result actually differs.
            this.IsCopyPossible = this.IsScanPossible && this.IsPrintPossible;
            this.CalculateIsScanCopyPrintSelectionPossible();
            this.AdjustServerTypeRelatedProperties();
            break;
          case IsPrintPossiblePropertyName:
            this.IsCopyPossible = this.IsScanPossible && this.IsPrintPossible;
            this.CalculateIsScanCopyPrintSelectionPossible();
            break;
          // Rename and copy changes affect only the count of possibilities, not the server-type
          // related flags.
          case IsRenamePossiblePropertyName:
          case IsCopyPossiblePropertyName:
            this.CalculateIsScanCopyPrintSelectionPossible();
            break;
          // Raised only by the ServerType setter on a real change, or twice by ReassignServerType.
          case ServerTypePropertyName:
            this.AdjustServerTypeRelatedProperties();
            break;
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    /// <summary>
    /// Reacts to scanner controller property changes.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The event data.
    /// </param>
    private void ScannerController_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        switch (e.PropertyName)
        {
          // The literal must match the scanner controller's property name. A renamed property
          // would silently stop this update.
          case "ActiveScanner":
            // A missing scanner, meaning null, makes scanning impossible, and through the cascade
            // copying too.
            this.IsScanPossible = this._scannerController.ActiveScanner != null;
            break;
          // Reuses this class's constant, so it matches only while the scanner controller's
          // property is also named ServerType.
          case ServerTypePropertyName:
            LantavoTracer.TraceInfo("ServerType: {0} -> {1}", this._serverType, this._scannerController.ServerType);
            this.ServerType = this._scannerController.ServerType;
            break;
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    /// <summary>
    /// Handles the propertychanged event for the client setting.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The event data.
    /// </param>
    private void ClientSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        switch (e.PropertyName)
        {
          // These constants are matched against the client setting's change notifications, so the
          // client setting's property names must equal this class's property names.
          case UserInterfaceModePropertyName:
            this.UserInterfaceMode = this._clientSetting.UserInterfaceMode;
            break;
          case IsRenamePossiblePropertyName:
            this.IsRenamePossible = this._clientSetting.IsRenamePossible;
            break;
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    /// <summary>
    /// Reassigns the <see cref="ServerType" /> value (sends out property changes).
    /// </summary>
    public void ReassignServerType()
    {
      // Forces ServerType change notifications even when the value is unchanged, so
      // AdjustServerTypeRelatedProperties and the bindings run again.
      LantavoServerType actual = this.ServerType;
      LantavoServerType helper = LantavoServerType.StandFolder;

      LantavoTracer.TraceInfo("ServerType: {0} -> {1} -> {2}", this._serverType, helper, actual);
      // If the current value is already StandFolder, this assignment and the next one are both
      // equal to the stored value. Then no notification is raised at all.
      this.ServerType = helper;

      // maybe not effective if value is the initial value
      this.ServerType = actual;
    }

    /// <summary>
    /// Updates all properties related to server type.
    /// </summary>
    private void AdjustServerTypeRelatedProperties()
    {
      // The order matters: IsPrintPossible is set first, so the status button and tab bar flags
      // below read the new value. Its own change cascade has already finished by then.
      switch (this.ServerType)
      {
        // The StandFolder and StandIs setups always allow printing. The status buttons follow what
        // is possible. The tab bar is shown when there is at least printing or scanning.
        case LantavoServerType.StandFolder:
        case LantavoServerType.StandIs:
          this.IsPrintPossible = true;
          this.IsPrinterStatusButtonVisible = this.IsPrintPossible;
          this.IsScannerStatusButtonVisible = this.IsScanPossible;

          this.IsPrinterStatusButtonEnabled = true;
          this.IsScannerStatusButtonEnabled = true;
          this.IsServerConnectionControlVisible = this.IsPrintPossible;
          // Because IsPrintPossible was just set to true, this is always true in this branch.
          this.IsMainTabBarVisible = this.IsPrintPossible || this.IsScanPossible;
          break;
        // The IsOnly setup cannot print. The printer button stays visible but disabled, so printer
        // status is shown without being usable.
        case LantavoServerType.IsOnly:
          this.IsPrintPossible = false;
          this.IsPrinterStatusButtonVisible = true;
          this.IsScannerStatusButtonVisible = true;
          this.IsPrinterStatusButtonEnabled = false;
          this.IsScannerStatusButtonEnabled = true;
          this.IsServerConnectionControlVisible = true;
          this.IsMainTabBarVisible = true;
          break;
        // The ImageClient setup cannot print. It hides the printer button and the connection
        // control, and shows the tab bar only while a scanner is present.
        case LantavoServerType.ImageClient:
          this.IsPrintPossible = false;
          this.IsPrinterStatusButtonVisible = false;
          this.IsScannerStatusButtonVisible = true;
          this.IsPrinterStatusButtonEnabled = false;
          this.IsScannerStatusButtonEnabled = true;
          this.IsServerConnectionControlVisible = false;
          this.IsMainTabBarVisible = this.IsScanPossible;
          break;
        // Unknown server types hide the tab bar and leave every other flag as it was.
        default:
          this.IsMainTabBarVisible = false;
          break;
      }
    }

    /// <summary>
    /// Updates the tab visibility due to possibilities and the currently visible tabs.
    /// </summary>
    private void UpdateTabVisibility()
    {
      bool noTabOrInvalidTabVisible;

      // Only the first visible tab found in the order print, scan, copy, rename is checked. The
      // check is whether that tab is still possible.
      if (this.IsPrintTabVisible)
      {
        noTabOrInvalidTabVisible = !this.IsPrintPossible;
      }
      else if (this.IsScanTabVisible)
      {
        noTabOrInvalidTabVisible = !this.IsScanPossible;
      }
      else if (this.IsCopyTabVisible)
      {
        noTabOrInvalidTabVisible = !this.IsCopyPossible;
      }
      else if (this.IsRenameTabVisible)
      {
        noTabOrInvalidTabVisible = !this.IsRenamePossible;
      }
      else
      {
        // No tab is visible, which is the initial state, so one has to be chosen.
        noTabOrInvalidTabVisible = true;
      }

      // ONLY set one tab visible
      if (noTabOrInvalidTabVisible)
      {
        // Copy is never chosen automatically. It is shown only through a job-opened message or
        // when it is the only possibility.
        this.IsCopyTabVisible = false;

        // The fallback priority is print, then scan, then rename. The chosen tab is set last, so
        // there is never a moment with two tabs visible.
        if (this.IsPrintPossible)
        {
          this.IsScanTabVisible = false;
          this.IsRenameTabVisible = false;
          this.IsPrintTabVisible = true;
        }
        else if (this.IsScanPossible)
        {
          this.IsPrintTabVisible = false;
          this.IsRenameTabVisible = false;
          this.IsScanTabVisible = true;
        }
        else if (this.IsRenamePossible)
        {
          this.IsPrintTabVisible = false;
          this.IsScanTabVisible = false;
          this.IsRenameTabVisible = true;
        }
        else
        {
          // this should not happen because it would imply there is neither a print driver nor a scanner nor rename possibility
          this.IsPrintTabVisible = false;
          this.IsRenameTabVisible = false;
          this.IsScanTabVisible = true;
        }
      }
    }

    /// <summary>
    /// Calculate whether the initial has to be shown.
    /// </summary>
    private void CalculateIsScanCopyPrintSelectionPossible()
    {
      // Copy is counted on its own. For example, with a scanner and printing, copy is also
      // possible, so the count is 3 and the selection is shown. With only printing, the count is
      // 1.
      int possibilityCount = 0;
      if (this.IsScanPossible)
      {
        possibilityCount++;
      }

      if (this.IsPrintPossible)
      {
        possibilityCount++;
      }

      if (this.IsCopyPossible)
      {
        possibilityCount++;
      }

      if (this.IsRenamePossible)
      {
        possibilityCount++;
      }

      // Rename alone, or print alone, gives 1, so there is no selection. Zero also gives false.
      this.IsScanCopyPrintSelectionPossible = possibilityCount > 1;

      // if only one page is possible this tab must be visible
      if (possibilityCount == 1)
      {
        // With exactly one possibility, exactly one of these becomes true, and the others are
        // cleared.
        this.IsScanTabVisible = this.IsScanPossible;
        this.IsPrintTabVisible = this.IsPrintPossible;
        this.IsCopyTabVisible = this.IsCopyPossible;
        this.IsRenameTabVisible = this.IsRenamePossible;

        // These checks run in sequence, so a later matching branch overrides the button flags set
        // by an earlier one. This overrides the values from AdjustServerTypeRelatedProperties.
        if (this.IsScanPossible)
        {
          this.IsPrinterStatusButtonVisible = false;
          this.IsScannerStatusButtonVisible = true;
        }

        if (this.IsPrintTabVisible)
        {
          this.IsPrinterStatusButtonVisible = true;
          this.IsScannerStatusButtonVisible = false;
        }

        if (this.IsCopyTabVisible)
        {
          this.IsPrinterStatusButtonVisible = true;
          this.IsScannerStatusButtonVisible = true;
        }

        if (this.IsRenameTabVisible)
        {
          this.IsPrinterStatusButtonVisible = false;
          this.IsScannerStatusButtonVisible = false;
        }
      }

      // after the visibility flags have been calculated, instance tab affiliation can be calculated
      this.UpdateTabVisibility();
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, 
    /// or resetting unmanaged resources.
    /// </summary>
    public override void Cleanup()
    {
      // Every subscription made in the constructor is detached here. Without this, the controller,
      // the shared setting and the messenger would keep calling into an instance that has been
      // cleaned up.
      this.PropertyChanged -= this.This_PropertyChanged;
      this._scannerController.PropertyChanged -= this.ScannerController_PropertyChanged;
      this._clientSetting.PropertyChanged -= this.ClientSetting_PropertyChanged;
      Messenger.Default.Unregister<LantavoJobOpenedMessageObject>(this, this.HandleMessageObject);
      Messenger.Default.Unregister<LantavoEnhancedPreviewVisibilityMessageObject>(this, this.HandleMessageObject);

      // The base cleanup is called last, after this class has stopped reacting to events.
      base.Cleanup();
    }

    #endregion
  }
}

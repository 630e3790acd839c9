CREATE TABLE [LantavoJobItems] (
    [Id] bigint NOT NULL,
    [JobType] bigint NOT NULL,
    [JobTitle] nvarchar(max)(max) NULL,
    [JobOwner] nvarchar(max)(max) NULL,
    [JobCreatorType] bigint NOT NULL,
    [PresetId] int NOT NULL,
    [MediaSizeGroup] int NOT NULL,
    [JobOrdering] int NOT NULL,
    [PrintSetting_NestingMode] int NOT NULL,
    [PrintSetting_MaximumHeight] float NOT NULL,
    [IsVisible] bit NOT NULL,
    [LastSubmittedAt] datetime NOT NULL,
    [JobPriority] int NOT NULL,
    [SecurePrintingMode] int NOT NULL,
    [SecurePrintingToken] nvarchar(max)(max) NULL,
    [SetCount] int NOT NULL,
    [SetCollate] bit NOT NULL,
    [DoPrintJobSeparator] bit NOT NULL,
    [DoPrintSetSeparator] bit NOT NULL,
    [ReverseImportOrder] bit NOT NULL,
    [AccountingSetting_Id] bigint NULL,
    CONSTRAINT [PK_LantavoJobItems] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoAccountingSettings] (
    [Id] bigint NOT NULL,
    [UserSid] nvarchar(max)(max) NULL,
    CONSTRAINT [PK_LantavoAccountingSettings] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoAccountingValues] (
    [Id] bigint NOT NULL,
    [TagId] int NOT NULL,
    [Value] nvarchar(max)(max) NULL,
    [LantavoAccountingSetting_Id] bigint NULL,
    CONSTRAINT [PK_LantavoAccountingValues] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoJobFiles] (
    [Id] bigint NOT NULL,
    [DisplayName] nvarchar(max)(max) NULL,
    [OriginalFileName] nvarchar(max)(max) NULL,
    [HashCode] nvarchar(max)(max) NULL,
    [FileIndex] smallint NOT NULL,
    [FileDetail_Id] bigint NULL,
    [JobItem_Id] bigint NULL,
    [ScanSetting_Id] bigint NULL,
    CONSTRAINT [PK_LantavoJobFiles] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoFileDetails] (
    [Id] bigint NOT NULL,
    [HashCode] nvarchar(max)(max) NULL,
    [OriginalFileName] nvarchar(max)(max) NULL,
    [FilePoolFileName] nvarchar(max)(max) NULL,
    [FilePoolFileLastModified] datetime NOT NULL,
    [FileSizeInBytes] bigint NOT NULL,
    [FileType] int NOT NULL,
    [ImageDataFormat] int NOT NULL,
    [DownloadFilePath] nvarchar(max)(max) NULL,
    [DownloadingSourceFile] bit NOT NULL,
    [UploaderClientId] uniqueidentifier NOT NULL,
    [LocationType] int NOT NULL,
    CONSTRAINT [PK_LantavoFileDetails] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoPageDetails] (
    [Id] bigint NOT NULL,
    [PageIndex] int NOT NULL,
    [Title] nvarchar(max)(max) NULL,
    [Copies] int NOT NULL,
    [Coverage] float NOT NULL,
    [PreviewImageFile] nvarchar(max)(max) NULL,
    [ScanPassCache] nvarchar(max)(max) NULL,
    [ColorMode] int NOT NULL,
    [Size_Width] float NOT NULL,
    [Size_Height] float NOT NULL,
    [InkedArea_Position_Left] float NOT NULL,
    [InkedArea_Position_Top] float NOT NULL,
    [InkedArea_Size_Width] float NOT NULL,
    [InkedArea_Size_Height] float NOT NULL,
    [LegendLocation] int NOT NULL,
    [PageGraphicsEngineError_ExceptionNumber] int NOT NULL,
    [PageGraphicsEngineError_ExceptionMessage] nvarchar(max)(max) NULL,
    [HasRasterContents] bit NULL,
    [HasVectorContents] bit NULL,
    [TargetResolution] float NULL,
    [IsMergeControlSeen] bit NULL,
    [IsNoNegativeMotion] bit NULL,
    [DocumentSize_Position_Left] float NULL,
    [DocumentSize_Position_Top] float NULL,
    [DocumentSize_Size_Width] float NULL,
    [DocumentSize_Size_Height] float NULL,
    [SizePixel_Width] bigint NULL,
    [SizePixel_Height] bigint NULL,
    [InkedAreaPixel_Position_Left] bigint NULL,
    [InkedAreaPixel_Position_Top] bigint NULL,
    [InkedAreaPixel_Size_Width] bigint NULL,
    [InkedAreaPixel_Size_Height] bigint NULL,
    [BitsPerSample] tinyint NULL,
    [Resolution_HorizontalDpi] float NULL,
    [Resolution_VerticalDpi] float NULL,
    [Resolution_AspectRatio] float NULL,
    [ResolutionIsGuessed] bit NULL,
    [Discriminator] nvarchar(128) NOT NULL,
    [FileDetail_Id] bigint NULL,
    CONSTRAINT [PK_LantavoPageDetails] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoColorSpaceInfoes] (
    [Id] bigint NOT NULL,
    [ColorSpace] int NOT NULL,
    [EmbeddedProfileAvailable] bit NOT NULL,
    [LantavoPageDetail_Id] bigint NULL,
    CONSTRAINT [PK_LantavoColorSpaceInfoes] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoFonts] (
    [Id] bigint NOT NULL,
    [Name] nvarchar(max)(max) NULL,
    [ReplaceFontName] nvarchar(max)(max) NULL,
    [LantavoPdfPageDetail_Id] bigint NULL,
    [LantavoPostscriptPageDetail_Id] bigint NULL,
    CONSTRAINT [PK_LantavoFonts] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoJobPages] (
    [Id] bigint NOT NULL,
    [PageIndex] int NOT NULL,
    [Title] nvarchar(max)(max) NULL,
    [DisplayName] nvarchar(max)(max) NULL,
    [DisplayNumber] int NOT NULL,
    [OrderIndex] int NOT NULL,
    [IsInkedArea] bit NOT NULL,
    [PlaceholderSetting_FileIndex] int NOT NULL,
    [JobFile_Id] bigint NULL,
    [JobItem_Id] bigint NULL,
    CONSTRAINT [PK_LantavoJobPages] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoJobAreas] (
    [Id] bigint NOT NULL,
    [DisplayName] nvarchar(max)(max) NULL,
    [DisplayNumber] int NOT NULL,
    [TargetId] bigint NOT NULL,
    [UsedTargetId] bigint NOT NULL,
    [MediaIdentifier_MediaGroupId] int NOT NULL,
    [MediaIdentifier_MediaId] bigint NOT NULL,
    [MediaIdentifier_MediaVersionId] bigint NOT NULL,
    [MediaIdentifier_ColorantType] int NOT NULL,
    [MediaIdentifier_TagId] bigint NOT NULL,
    [MediaIdentifier_TagType] int NOT NULL,
    [PrintModeIdentifier_PrintModeId] int NOT NULL,
    [PrintModeIdentifier_PrintModeVersionId] int NOT NULL,
    [PrintModeIdentifier_TagId] bigint NOT NULL,
    [PrintModeIdentifier_TagType] int NOT NULL,
    [UsedMediaIdentifier_MediaGroupId] int NOT NULL,
    [UsedMediaIdentifier_MediaId] bigint NOT NULL,
    [UsedMediaIdentifier_MediaVersionId] bigint NOT NULL,
    [UsedMediaIdentifier_ColorantType] int NOT NULL,
    [UsedMediaIdentifier_TagId] bigint NOT NULL,
    [UsedMediaIdentifier_TagType] int NOT NULL,
    [UsedPrintModeIdentifier_PrintModeId] int NOT NULL,
    [UsedPrintModeIdentifier_PrintModeVersionId] int NOT NULL,
    [UsedPrintModeIdentifier_TagId] bigint NOT NULL,
    [UsedPrintModeIdentifier_TagType] int NOT NULL,
    [UseDefaultMedia] bit NOT NULL,
    [RequestedFeederMediaSizeId] int NOT NULL,
    [RequestedFeederType] int NOT NULL,
    [NeededMediaSizeId] int NOT NULL,
    [StampId] bigint NOT NULL,
    [ImageEnhancement] int NOT NULL,
    [IgnoreWastage] bit NOT NULL,
    [Mirroring] int NOT NULL,
    [TechnicalLabel_UseLabel] bit NOT NULL,
    [TechnicalLabel_LabelFields] int NOT NULL,
    [TechnicalLabel_Position] int NOT NULL,
    [Rectangle_Position_Left] float NOT NULL,
    [Rectangle_Position_Top] float NOT NULL,
    [Rectangle_Size_Width] float NOT NULL,
    [Rectangle_Size_Height] float NOT NULL,
    [UserRotation] int NOT NULL,
    [PrintSetting_NestingMode] int NOT NULL,
    [PrintSetting_MaximumHeight] float NOT NULL,
    [PanelSetting_HorizontalPanelMode] int NOT NULL,
    [PanelSetting_HorizontalCount] int NOT NULL,
    [PanelSetting_PanelWidth] float NOT NULL,
    [ScalingSetting_Id] bigint NOT NULL,
    [ScalingSetting_ScaleBy] int NOT NULL,
    [ScalingSetting_Factor] float NOT NULL,
    [ScalingSetting_PageSizeId] int NOT NULL,
    [ScalingSetting_Width] float NOT NULL,
    [ScalingSetting_Height] float NOT NULL,
    [ScalingSetting_DoFitToPlacementPage] bit NOT NULL,
    [PlacementSetting_Id] bigint NOT NULL,
    [PlacementSetting_PlacementMode] int NOT NULL,
    [PlacementSetting_AnchorRoll] int NOT NULL,
    [PlacementSetting_DoCropOnPrinterMargins] bit NOT NULL,
    [PlacementSetting_Border_Top] float NOT NULL,
    [PlacementSetting_Border_Left] float NOT NULL,
    [PlacementSetting_Border_Bottom] float NOT NULL,
    [PlacementSetting_Border_Right] float NOT NULL,
    [PlacementSetting_PageSizeId] int NOT NULL,
    [PlacementSetting_PageSizeWidth] float NOT NULL,
    [PlacementSetting_PageSizeHeight] float NOT NULL,
    [PlacementSetting_PageSizeOrientation] int NOT NULL,
    [Finishing_FoldingId] int NOT NULL,
    [Finishing_ExitTray] int NOT NULL,
    [Label_Text] nvarchar(max)(max) NULL,
    [Watermark_Dummy] nvarchar(max)(max) NULL,
    [EffectiveScalingPlacement_ScalingFactor] float NOT NULL,
    [EffectiveScalingPlacement_OutputRotation] int NOT NULL,
    [EffectiveScalingPlacement_OutputAnchorRoll] int NOT NULL,
    [EffectiveScalingPlacement_OutputWhiteBorder_Top] float NOT NULL,
    [EffectiveScalingPlacement_OutputWhiteBorder_Left] float NOT NULL,
    [EffectiveScalingPlacement_OutputWhiteBorder_Bottom] float NOT NULL,
    [EffectiveScalingPlacement_OutputWhiteBorder_Right] float NOT NULL,
    [EffectiveScalingPlacement_OutputFoldingProgramNumber] int NOT NULL,
    [EffectiveScalingPlacement_OutputDelayForNextPage] int NOT NULL,
    [UnitaryMediaInfoSubset_Identifier_MediaGroupId] int NOT NULL,
    [UnitaryMediaInfoSubset_Identifier_MediaId] bigint NOT NULL,
    [UnitaryMediaInfoSubset_Identifier_MediaVersionId] bigint NOT NULL,
    [UnitaryMediaInfoSubset_Identifier_ColorantType] int NOT NULL,
    [UnitaryMediaInfoSubset_Identifier_TagId] bigint NOT NULL,
    [UnitaryMediaInfoSubset_Identifier_TagType] int NOT NULL,
    [UnitaryMediaInfoSubset_DisplayName] nvarchar(max)(max) NULL,
    [UnitaryMediaInfoSubset_MediaType_MediaTypeParameter] nvarchar(max)(max) NULL,
    [UnitaryMediaInfoSubset_MediaType_MediaSubTypeParameter] nvarchar(max)(max) NULL,
    [UnitaryMediaInfoSubset_Creator] int NOT NULL,
    [UnitaryMediaInfoSubset_IsFavorite] bit NOT NULL,
    [UnitaryMediaInfoSubset_IsLoaded] bit NOT NULL,
    [UnitaryMediaInfoSubset_Order] int NOT NULL,
    [UnitaryMediaInfoSubset_PhysicalPath] nvarchar(max)(max) NULL,
    [HpglSetting_Id] bigint NULL,
    [JobPage_Id] bigint NULL,
    [PrintQualitySetting_Id] bigint NULL,
    [PsSetting_Id] bigint NULL,
    CONSTRAINT [PK_LantavoJobAreas] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoHpglSettings] (
    [Id] bigint NOT NULL,
    [Merge] bit NOT NULL,
    [SnapToSolid] bit NOT NULL,
    [PenWidthByFile] bit NOT NULL,
    [PenColorByFile] bit NOT NULL,
    [LineRasterMode] int NOT NULL,
    [LineWidthCompensation] float NOT NULL,
    [UseRoundEndCappings] bit NOT NULL,
    [UsePhotoRasterMode] bit NOT NULL,
    [RasterDensity] float NOT NULL,
    [RtlRasterMode] int NOT NULL,
    [AdditionalParameter] nvarchar(max)(max) NULL,
    CONSTRAINT [PK_LantavoHpglSettings] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoHpglPens] (
    [Id] bigint NOT NULL,
    [PenNumber] int NOT NULL,
    [Width] float NOT NULL,
    [Color_ValueR] smallint NOT NULL,
    [Color_ValueG] smallint NOT NULL,
    [Color_ValueB] smallint NOT NULL,
    [LantavoHpglSetting_Id] bigint NULL,
    CONSTRAINT [PK_LantavoHpglPens] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoJobPanels] (
    [Id] bigint NOT NULL,
    [DisplayName] nvarchar(max)(max) NULL,
    [DisplayNumber] int NOT NULL,
    [Copies] int NOT NULL,
    [Rectangle_Position_Left] float NOT NULL,
    [Rectangle_Position_Top] float NOT NULL,
    [Rectangle_Size_Width] float NOT NULL,
    [Rectangle_Size_Height] float NOT NULL,
    [JobArea_Id] bigint NULL,
    CONSTRAINT [PK_LantavoJobPanels] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoJobObjects] (
    [Id] bigint NOT NULL,
    [Status] bigint NOT NULL,
    [WaitingReason] int NOT NULL,
    [SetNumber] int NOT NULL,
    [CopyNumber] int NOT NULL,
    [FinishedAt] datetime NULL,
    [AttachedTargetId] bigint NOT NULL,
    [PrintTaskId] bigint NOT NULL,
    [UsedFeederMediaSizeId] int NOT NULL,
    [EffectiveRotation] int NOT NULL,
    [UsedMonochromeColorant] int NOT NULL,
    [CostTrackingData_Id] bigint NULL,
    [JobPanel_Id] bigint NULL,
    CONSTRAINT [PK_LantavoJobObjects] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoCostTrackingDatas] (
    [Id] bigint NOT NULL,
    [Coverage] float NOT NULL,
    [NonwhiteCoverage] float NOT NULL,
    [Wastage] float NOT NULL,
    [RollWidth] float NOT NULL,
    [LastPrintedAt] datetime NULL,
    CONSTRAINT [PK_LantavoCostTrackingDatas] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoPlaneCoverages] (
    [Id] bigint NOT NULL,
    [PlaneColor] int NOT NULL,
    [Coverage] float NOT NULL,
    [LantavoCostTrackingData_Id] bigint NULL,
    CONSTRAINT [PK_LantavoPlaneCoverages] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoPrintQualitySettings] (
    [Id] bigint NOT NULL,
    [ColorMode] int NOT NULL,
    [ColorManagementColorSpace] int NOT NULL,
    [IccSetting_RgbInputProfileId] int NOT NULL,
    [IccSetting_RgbUseEmbeddedProfile] bit NOT NULL,
    [IccSetting_UseFastColor] bit NOT NULL,
    [IccSetting_UseX3Profile] bit NOT NULL,
    [IccSetting_CmykInputProfileId] int NOT NULL,
    [IccSetting_CmykUseEmbeddedProfile] bit NOT NULL,
    [IccSetting_DisableColorManagementForDeviceCmyk] bit NOT NULL,
    [IccSetting_EnableOverprint] bit NOT NULL,
    [IccSetting_RenderingIntent] int NOT NULL,
    [FilterChainBlack_Id] bigint NULL,
    [FilterChainCmyk_Id] bigint NULL,
    [FilterChainGray_Id] bigint NULL,
    [FilterChainLab_Id] bigint NULL,
    [FilterChainRgb_Id] bigint NULL,
    CONSTRAINT [PK_LantavoPrintQualitySettings] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoFilterChains] (
    [Id] bigint NOT NULL,
    [Discriminator] nvarchar(128) NOT NULL,
    [AutoThreshold_Id] bigint NULL,
    [BlackWhitePoint_Id] bigint NULL,
    [ColorExchange_Id] bigint NULL,
    [GammaAdjust_Id] bigint NULL,
    [GreyCorrection_Id] bigint NULL,
    [ModifyMonochrome_Id] bigint NULL,
    [SharpSmooth_Id] bigint NULL,
    [SnapBlackWhite_Id] bigint NULL,
    [SnapGrey_Id] bigint NULL,
    CONSTRAINT [PK_LantavoFilterChains] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoFilterAutoThresholds] (
    [Id] bigint NOT NULL,
    [Active] bit NOT NULL,
    [Radius] float NOT NULL,
    [RadiusIsPixel] bit NOT NULL,
    [ChopBlack] float NOT NULL,
    [ChopWhite] float NOT NULL,
    [MaximumBlack] float NOT NULL,
    [MinimumWhite] float NOT NULL,
    [Offset] float NOT NULL,
    [DifferenceFactor] float NOT NULL,
    CONSTRAINT [PK_LantavoFilterAutoThresholds] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoFilterBlackWhitePoints] (
    [Id] bigint NOT NULL,
    [BlackPoint_Value_Value0] smallint NOT NULL,
    [BlackPoint_Value_Value1] smallint NOT NULL,
    [BlackPoint_Value_Value2] smallint NOT NULL,
    [BlackPoint_Value_Value3] smallint NOT NULL,
    [BlackPoint_Fraction] float NOT NULL,
    [BlackPoint_IsAdaptive] bit NOT NULL,
    [BlackPoint_IsColorized] bit NOT NULL,
    [WhitePoint_Value_Value0] smallint NOT NULL,
    [WhitePoint_Value_Value1] smallint NOT NULL,
    [WhitePoint_Value_Value2] smallint NOT NULL,
    [WhitePoint_Value_Value3] smallint NOT NULL,
    [WhitePoint_Fraction] float NOT NULL,
    [WhitePoint_IsAdaptive] bit NOT NULL,
    [WhitePoint_IsColorized] bit NOT NULL,
    [KeepSaturation] bit NOT NULL,
    CONSTRAINT [PK_LantavoFilterBlackWhitePoints] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoFilterColorExchanges] (
    [Id] bigint NOT NULL,
    [Active] bit NOT NULL,
    CONSTRAINT [PK_LantavoFilterColorExchanges] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoColorExchanges] (
    [Id] bigint NOT NULL,
    [SourceColor_ValueL] tinyint NOT NULL,
    [SourceColor_ValueA] smallint NOT NULL,
    [SourceColor_ValueB] smallint NOT NULL,
    [TargetColor_ValueL] tinyint NOT NULL,
    [TargetColor_ValueA] smallint NOT NULL,
    [TargetColor_ValueB] smallint NOT NULL,
    [ExchangeRadius] float NOT NULL,
    [LantavoFilterColorExchange_Id] bigint NULL,
    CONSTRAINT [PK_LantavoColorExchanges] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoFilterGammaAdjusts] (
    [Id] bigint NOT NULL,
    [Gamma_Value0] float NOT NULL,
    [Gamma_Value1] float NOT NULL,
    [Gamma_Value2] float NOT NULL,
    [GammaIsCmy] bit NOT NULL,
    [Brightness] float NOT NULL,
    [Contrast] float NOT NULL,
    [GammaGreenRed] float NOT NULL,
    [GammaBlueYellow] float NOT NULL,
    [Saturation_GammaAPlus] float NOT NULL,
    [Saturation_GammaAMinus] float NOT NULL,
    [Saturation_GammaBPlus] float NOT NULL,
    [Saturation_GammaBMinus] float NOT NULL,
    CONSTRAINT [PK_LantavoFilterGammaAdjusts] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoFilterGreyCorrections] (
    [Id] bigint NOT NULL,
    [Active] bit NOT NULL,
    CONSTRAINT [PK_LantavoFilterGreyCorrections] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoGreyCorrections] (
    [Id] bigint NOT NULL,
    [Value_Value0] smallint NOT NULL,
    [Value_Value1] smallint NOT NULL,
    [Value_Value2] smallint NOT NULL,
    [Value_Value3] smallint NOT NULL,
    [LantavoFilterGreyCorrection_Id] bigint NULL,
    CONSTRAINT [PK_LantavoGreyCorrections] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoFilterModifyMonochromes] (
    [Id] bigint NOT NULL,
    [Despeckle_Active] bit NOT NULL,
    [Despeckle_AllPixelNeighbors] bit NOT NULL,
    [Despeckle_FilterSize] float NOT NULL,
    [Despeckle_RelativeAreaSize] float NOT NULL,
    [HoleFilling_Active] bit NOT NULL,
    [HoleFilling_AllPixelNeighbors] bit NOT NULL,
    [HoleFilling_FilterSize] float NOT NULL,
    [HoleFilling_RelativeAreaSize] float NOT NULL,
    [Invert] bit NOT NULL,
    CONSTRAINT [PK_LantavoFilterModifyMonochromes] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoFilterSharpSmooths] (
    [Id] bigint NOT NULL,
    [Mode] int NOT NULL,
    [SharpValue] float NOT NULL,
    [SmoothValue] float NOT NULL,
    [FilterRadius] float NOT NULL,
    [LuminosityOnly] bit NOT NULL,
    [GreySteered] bit NOT NULL,
    [SimpleGrey] bit NOT NULL,
    [DescreenMode] int NOT NULL,
    [RgbClampMode] int NOT NULL,
    [AdaptiveSharpLevel] float NOT NULL,
    [AdaptiveSharpLimit] float NOT NULL,
    [AdaptiveSmoothLevel] float NOT NULL,
    [AdaptiveSmoothLimit] float NOT NULL,
    [TransferFactor] float NOT NULL,
    [PrimalTransfer] float NOT NULL,
    CONSTRAINT [PK_LantavoFilterSharpSmooths] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoFilterSnapBlackWhites] (
    [Id] bigint NOT NULL,
    [BlackPoint_Value_Value0] smallint NOT NULL,
    [BlackPoint_Value_Value1] smallint NOT NULL,
    [BlackPoint_Value_Value2] smallint NOT NULL,
    [BlackPoint_Value_Value3] smallint NOT NULL,
    [BlackPoint_Fraction] float NOT NULL,
    [BlackPoint_IsAdaptive] bit NOT NULL,
    [BlackPoint_IsColorized] bit NOT NULL,
    [WhitePoint_Value_Value0] smallint NOT NULL,
    [WhitePoint_Value_Value1] smallint NOT NULL,
    [WhitePoint_Value_Value2] smallint NOT NULL,
    [WhitePoint_Value_Value3] smallint NOT NULL,
    [WhitePoint_Fraction] float NOT NULL,
    [WhitePoint_IsAdaptive] bit NOT NULL,
    [WhitePoint_IsColorized] bit NOT NULL,
    CONSTRAINT [PK_LantavoFilterSnapBlackWhites] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoFilterSnapGreys] (
    [Id] bigint NOT NULL,
    [InputSaturationLow] float NOT NULL,
    [InputSaturationHigh] float NOT NULL,
    [OutputSaturationLow] float NOT NULL,
    [OutputSaturationHigh] float NOT NULL,
    [OutputSaturationMaximum] float NOT NULL,
    CONSTRAINT [PK_LantavoFilterSnapGreys] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoPsSettings] (
    [Id] bigint NOT NULL,
    [ApplyTransparency] bit NOT NULL,
    [MinFeatureSize] int NOT NULL,
    [MinLineWidth] int NOT NULL,
    [NoInterpolation] bit NOT NULL,
    [DitherPPI] int NOT NULL,
    [ScreenFrequency] int NOT NULL,
    [DitherMode] int NOT NULL,
    [ShowAnnotations] bit NOT NULL,
    CONSTRAINT [PK_LantavoPsSettings] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoScanSettings] (
    [Id] bigint NOT NULL,
    [ScanStatus] bigint NOT NULL,
    [ScanMode] int NOT NULL,
    [ScanSize_Width] float NOT NULL,
    [ScanSize_Height] float NOT NULL,
    [AutomaticWidth] bit NOT NULL,
    [AutomaticHeight] bit NOT NULL,
    [ColorMode] int NOT NULL,
    [OutputResolution] float NOT NULL,
    [DoDeskew] bit NOT NULL,
    [DoInvert] bit NOT NULL,
    [DoDespeckle] bit NOT NULL,
    [Mirroring] int NOT NULL,
    [Rotation] int NOT NULL,
    [ScalingFactor] float NOT NULL,
    [TopLabel] nvarchar(max)(max) NULL,
    [StampId] int NOT NULL,
    [FileFormatOutputSetting_Id] bigint NOT NULL,
    [FileFormatOutputSetting_ImageDataFormat] int NOT NULL,
    [FileFormatOutputSetting_FileCompressionMono_Method] int NOT NULL,
    [FileFormatOutputSetting_FileCompressionMono_Value] int NOT NULL,
    [FileFormatOutputSetting_FileCompressionMono_ConfirmOnSubmission] bit NOT NULL,
    [FileFormatOutputSetting_FileCompressionGray_Method] int NOT NULL,
    [FileFormatOutputSetting_FileCompressionGray_Value] int NOT NULL,
    [FileFormatOutputSetting_FileCompressionGray_ConfirmOnSubmission] bit NOT NULL,
    [FileFormatOutputSetting_FileCompressionColor_Method] int NOT NULL,
    [FileFormatOutputSetting_FileCompressionColor_Value] int NOT NULL,
    [FileFormatOutputSetting_FileCompressionColor_ConfirmOnSubmission] bit NOT NULL,
    [DoScanToFile] bit NOT NULL,
    [FileName] nvarchar(max)(max) NULL,
    [FileNameForTemplate] nvarchar(max)(max) NULL,
    [FullFilename] nvarchar(max)(max) NULL,
    [FileDestinationFolder] nvarchar(max)(max) NULL,
    [FileMailboxId] int NOT NULL,
    [DoMultipage] bit NOT NULL,
    [DoIncrementFileName] bit NOT NULL,
    [RecipientEmail] nvarchar(max)(max) NULL,
    [ResultingFileSize] bigint NOT NULL,
    [FinishedAt] datetime NULL,
    [ScanQuality_Id] bigint NULL,
    CONSTRAINT [PK_LantavoScanSettings] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoScanQualitySettings] (
    [Id] bigint NOT NULL,
    [FilterChainColor_Id] bigint NULL,
    [FilterChainMono_Id] bigint NULL,
    CONSTRAINT [PK_LantavoScanQualitySettings] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoSetupStringKeyValues] (
    [Id] bigint NOT NULL,
    [Key] nvarchar(max)(max) NULL,
    [Value] nvarchar(max)(max) NULL,
    CONSTRAINT [PK_LantavoSetupStringKeyValues] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoSetupStringDatas] (
    [Id] bigint NOT NULL,
    [SetupString] nvarchar(max)(max) NULL,
    CONSTRAINT [PK_LantavoSetupStringDatas] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoJobItemSubsets] (
    [Id] bigint NOT NULL,
    [JobType] bigint NOT NULL,
    [JobTitle] nvarchar(max)(max) NULL,
    [DisplayName] nvarchar(max)(max) NULL,
    [DisplayNumber] int NOT NULL,
    [JobOwner] nvarchar(max)(max) NULL,
    [JobCreatorType] bigint NOT NULL,
    [UserSid] nvarchar(max)(max) NULL,
    [AccountingProject] nvarchar(max)(max) NULL,
    [AccountingDepartment] nvarchar(max)(max) NULL,
    [JobPriority] int NOT NULL,
    [SecurePrintingMode] int NOT NULL,
    [SecurePrintingToken] nvarchar(max)(max) NULL,
    [LastSubmittedAt] datetime NOT NULL,
    CONSTRAINT [PK_LantavoJobItemSubsets] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoJobFileSubsets] (
    [Id] bigint NOT NULL,
    [FileFingerprint] nvarchar(max)(max) NULL,
    [FilePoolFileName] nvarchar(max)(max) NULL,
    [FileSizeInBytes] bigint NOT NULL,
    [ScanStatus] bigint NOT NULL,
    [ScanFinishedAt] datetime NULL,
    [ScanFileName] nvarchar(max)(max) NULL,
    [JobItemSubset_Id] bigint NULL,
    CONSTRAINT [PK_LantavoJobFileSubsets] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoJobPageSubsets] (
    [Id] bigint NOT NULL,
    [JobFileSubset_Id] bigint NULL,
    CONSTRAINT [PK_LantavoJobPageSubsets] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoJobAreaSubsets] (
    [Id] bigint NOT NULL,
    [TargetId] bigint NOT NULL,
    [UsedTargetId] bigint NOT NULL,
    [JobPageSubset_Id] bigint NULL,
    CONSTRAINT [PK_LantavoJobAreaSubsets] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoJobPanelSubsets] (
    [Id] bigint NOT NULL,
    [JobAreaSubset_Id] bigint NULL,
    CONSTRAINT [PK_LantavoJobPanelSubsets] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoJobObjectSubsets] (
    [Id] bigint NOT NULL,
    [Status] bigint NOT NULL,
    [WaitingReason] int NOT NULL,
    [FinishedAt] datetime NULL,
    [OverallProgress] float NOT NULL,
    [JobPanelSubset_Id] bigint NULL,
    CONSTRAINT [PK_LantavoJobObjectSubsets] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoTags] (
    [Id] int NOT NULL,
    [BaseIndex] int NOT NULL,
    [DisplayName] nvarchar(max)(max) NULL,
    [LocalizationKey] nvarchar(max)(max) NULL,
    [Description] nvarchar(max)(max) NULL,
    [IsActive] bit NOT NULL,
    [IsVisible] bit NOT NULL,
    [IsPrivate] bit NOT NULL,
    [Order] int NOT NULL,
    [UserSid] nvarchar(max)(max) NULL,
    [TagType] int NOT NULL,
    [GraphicsMode] nvarchar(max)(max) NULL,
    [QualityMode] nvarchar(max)(max) NULL,
    [Discriminator] nvarchar(128) NOT NULL,
    CONSTRAINT [PK_LantavoTags] PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoJobTemplates] (
    [Id] uniqueidentifier NOT NULL,
    [TemplateType] int NOT NULL,
    [DisplayName] nvarchar(max)(max) NULL,
    [ClientId] uniqueidentifier NOT NULL,
    [JobItem_Id] bigint NULL,
    CONSTRAINT [PK_LantavoJobTemplates] PRIMARY KEY ([Id])
);
GO
ALTER TABLE [LantavoJobItems] ADD CONSTRAINT [LantavoJobItem_AccountingSetting] FOREIGN KEY ([AccountingSetting_Id]) REFERENCES [LantavoAccountingSettings] ([Id]);
GO
ALTER TABLE [LantavoAccountingValues] ADD CONSTRAINT [LantavoAccountingSetting_AccountingValues] FOREIGN KEY ([LantavoAccountingSetting_Id]) REFERENCES [LantavoAccountingSettings] ([Id]);
GO
ALTER TABLE [LantavoJobFiles] ADD CONSTRAINT [LantavoJobFile_FileDetail] FOREIGN KEY ([FileDetail_Id]) REFERENCES [LantavoFileDetails] ([Id]);
GO
ALTER TABLE [LantavoJobFiles] ADD CONSTRAINT [LantavoJobFile_JobItem] FOREIGN KEY ([JobItem_Id]) REFERENCES [LantavoJobItems] ([Id]);
GO
ALTER TABLE [LantavoJobFiles] ADD CONSTRAINT [LantavoJobFile_ScanSetting] FOREIGN KEY ([ScanSetting_Id]) REFERENCES [LantavoScanSettings] ([Id]);
GO
ALTER TABLE [LantavoPageDetails] ADD CONSTRAINT [LantavoPageDetail_FileDetail] FOREIGN KEY ([FileDetail_Id]) REFERENCES [LantavoFileDetails] ([Id]);
GO
ALTER TABLE [LantavoColorSpaceInfoes] ADD CONSTRAINT [LantavoPageDetail_ColorSpaceInfos] FOREIGN KEY ([LantavoPageDetail_Id]) REFERENCES [LantavoPageDetails] ([Id]);
GO
ALTER TABLE [LantavoFonts] ADD CONSTRAINT [LantavoPdfPageDetail_Fonts] FOREIGN KEY ([LantavoPdfPageDetail_Id]) REFERENCES [LantavoPageDetails] ([Id]);
GO
ALTER TABLE [LantavoFonts] ADD CONSTRAINT [LantavoPostscriptPageDetail_Fonts] FOREIGN KEY ([LantavoPostscriptPageDetail_Id]) REFERENCES [LantavoPageDetails] ([Id]);
GO
ALTER TABLE [LantavoJobPages] ADD CONSTRAINT [LantavoJobPage_JobFile] FOREIGN KEY ([JobFile_Id]) REFERENCES [LantavoJobFiles] ([Id]);
GO
ALTER TABLE [LantavoJobPages] ADD CONSTRAINT [LantavoJobPage_JobItem] FOREIGN KEY ([JobItem_Id]) REFERENCES [LantavoJobItems] ([Id]);
GO
ALTER TABLE [LantavoJobAreas] ADD CONSTRAINT [LantavoJobArea_HpglSetting] FOREIGN KEY ([HpglSetting_Id]) REFERENCES [LantavoHpglSettings] ([Id]);
GO
ALTER TABLE [LantavoJobAreas] ADD CONSTRAINT [LantavoJobArea_JobPage] FOREIGN KEY ([JobPage_Id]) REFERENCES [LantavoJobPages] ([Id]);
GO
ALTER TABLE [LantavoJobAreas] ADD CONSTRAINT [LantavoJobArea_PrintQualitySetting] FOREIGN KEY ([PrintQualitySetting_Id]) REFERENCES [LantavoPrintQualitySettings] ([Id]);
GO
ALTER TABLE [LantavoJobAreas] ADD CONSTRAINT [LantavoJobArea_PsSetting] FOREIGN KEY ([PsSetting_Id]) REFERENCES [LantavoPsSettings] ([Id]);
GO
ALTER TABLE [LantavoHpglPens] ADD CONSTRAINT [LantavoHpglSetting_HpglPens] FOREIGN KEY ([LantavoHpglSetting_Id]) REFERENCES [LantavoHpglSettings] ([Id]);
GO
ALTER TABLE [LantavoJobPanels] ADD CONSTRAINT [LantavoJobPanel_JobArea] FOREIGN KEY ([JobArea_Id]) REFERENCES [LantavoJobAreas] ([Id]);
GO
ALTER TABLE [LantavoJobObjects] ADD CONSTRAINT [LantavoJobObject_CostTrackingData] FOREIGN KEY ([CostTrackingData_Id]) REFERENCES [LantavoCostTrackingDatas] ([Id]);
GO
ALTER TABLE [LantavoJobObjects] ADD CONSTRAINT [LantavoJobObject_JobPanel] FOREIGN KEY ([JobPanel_Id]) REFERENCES [LantavoJobPanels] ([Id]);
GO
ALTER TABLE [LantavoPlaneCoverages] ADD CONSTRAINT [LantavoCostTrackingData_PlaneCoverages] FOREIGN KEY ([LantavoCostTrackingData_Id]) REFERENCES [LantavoCostTrackingDatas] ([Id]);
GO
ALTER TABLE [LantavoPrintQualitySettings] ADD CONSTRAINT [LantavoPrintQualitySetting_FilterChainBlack] FOREIGN KEY ([FilterChainBlack_Id]) REFERENCES [LantavoFilterChains] ([Id]);
GO
ALTER TABLE [LantavoPrintQualitySettings] ADD CONSTRAINT [LantavoPrintQualitySetting_FilterChainCmyk] FOREIGN KEY ([FilterChainCmyk_Id]) REFERENCES [LantavoFilterChains] ([Id]);
GO
ALTER TABLE [LantavoPrintQualitySettings] ADD CONSTRAINT [LantavoPrintQualitySetting_FilterChainGray] FOREIGN KEY ([FilterChainGray_Id]) REFERENCES [LantavoFilterChains] ([Id]);
GO
ALTER TABLE [LantavoPrintQualitySettings] ADD CONSTRAINT [LantavoPrintQualitySetting_FilterChainLab] FOREIGN KEY ([FilterChainLab_Id]) REFERENCES [LantavoFilterChains] ([Id]);
GO
ALTER TABLE [LantavoPrintQualitySettings] ADD CONSTRAINT [LantavoPrintQualitySetting_FilterChainRgb] FOREIGN KEY ([FilterChainRgb_Id]) REFERENCES [LantavoFilterChains] ([Id]);
GO
ALTER TABLE [LantavoFilterChains] ADD CONSTRAINT [LantavoFilterChain_AutoThreshold] FOREIGN KEY ([AutoThreshold_Id]) REFERENCES [LantavoFilterAutoThresholds] ([Id]);
GO
ALTER TABLE [LantavoFilterChains] ADD CONSTRAINT [LantavoFilterChain_BlackWhitePoint] FOREIGN KEY ([BlackWhitePoint_Id]) REFERENCES [LantavoFilterBlackWhitePoints] ([Id]);
GO
ALTER TABLE [LantavoFilterChains] ADD CONSTRAINT [LantavoFilterChain_ColorExchange] FOREIGN KEY ([ColorExchange_Id]) REFERENCES [LantavoFilterColorExchanges] ([Id]);
GO
ALTER TABLE [LantavoFilterChains] ADD CONSTRAINT [LantavoFilterChain_GammaAdjust] FOREIGN KEY ([GammaAdjust_Id]) REFERENCES [LantavoFilterGammaAdjusts] ([Id]);
GO
ALTER TABLE [LantavoFilterChains] ADD CONSTRAINT [LantavoFilterChain_GreyCorrection] FOREIGN KEY ([GreyCorrection_Id]) REFERENCES [LantavoFilterGreyCorrections] ([Id]);
GO
ALTER TABLE [LantavoFilterChains] ADD CONSTRAINT [LantavoFilterChain_ModifyMonochrome] FOREIGN KEY ([ModifyMonochrome_Id]) REFERENCES [LantavoFilterModifyMonochromes] ([Id]);
GO
ALTER TABLE [LantavoFilterChains] ADD CONSTRAINT [LantavoFilterChain_SharpSmooth] FOREIGN KEY ([SharpSmooth_Id]) REFERENCES [LantavoFilterSharpSmooths] ([Id]);
GO
ALTER TABLE [LantavoFilterChains] ADD CONSTRAINT [LantavoFilterChain_SnapBlackWhite] FOREIGN KEY ([SnapBlackWhite_Id]) REFERENCES [LantavoFilterSnapBlackWhites] ([Id]);
GO
ALTER TABLE [LantavoFilterChains] ADD CONSTRAINT [LantavoFilterChain_SnapGrey] FOREIGN KEY ([SnapGrey_Id]) REFERENCES [LantavoFilterSnapGreys] ([Id]);
GO
ALTER TABLE [LantavoColorExchanges] ADD CONSTRAINT [LantavoFilterColorExchange_ColorExchanges] FOREIGN KEY ([LantavoFilterColorExchange_Id]) REFERENCES [LantavoFilterColorExchanges] ([Id]);
GO
ALTER TABLE [LantavoGreyCorrections] ADD CONSTRAINT [LantavoFilterGreyCorrection_GreyCorrections] FOREIGN KEY ([LantavoFilterGreyCorrection_Id]) REFERENCES [LantavoFilterGreyCorrections] ([Id]);
GO
ALTER TABLE [LantavoScanSettings] ADD CONSTRAINT [LantavoScanSetting_ScanQuality] FOREIGN KEY ([ScanQuality_Id]) REFERENCES [LantavoScanQualitySettings] ([Id]);
GO
ALTER TABLE [LantavoScanQualitySettings] ADD CONSTRAINT [LantavoScanQualitySetting_FilterChainColor] FOREIGN KEY ([FilterChainColor_Id]) REFERENCES [LantavoFilterChains] ([Id]);
GO
ALTER TABLE [LantavoScanQualitySettings] ADD CONSTRAINT [LantavoScanQualitySetting_FilterChainMono] FOREIGN KEY ([FilterChainMono_Id]) REFERENCES [LantavoFilterChains] ([Id]);
GO
ALTER TABLE [LantavoJobFileSubsets] ADD CONSTRAINT [LantavoJobFileSubset_JobItemSubset] FOREIGN KEY ([JobItemSubset_Id]) REFERENCES [LantavoJobItemSubsets] ([Id]);
GO
ALTER TABLE [LantavoJobPageSubsets] ADD CONSTRAINT [LantavoJobPageSubset_JobFileSubset] FOREIGN KEY ([JobFileSubset_Id]) REFERENCES [LantavoJobFileSubsets] ([Id]);
GO
ALTER TABLE [LantavoJobAreaSubsets] ADD CONSTRAINT [LantavoJobAreaSubset_JobPageSubset] FOREIGN KEY ([JobPageSubset_Id]) REFERENCES [LantavoJobPageSubsets] ([Id]);
GO
ALTER TABLE [LantavoJobPanelSubsets] ADD CONSTRAINT [LantavoJobPanelSubset_JobAreaSubset] FOREIGN KEY ([JobAreaSubset_Id]) REFERENCES [LantavoJobAreaSubsets] ([Id]);
GO
ALTER TABLE [LantavoJobObjectSubsets] ADD CONSTRAINT [LantavoJobObjectSubset_JobPanelSubset] FOREIGN KEY ([JobPanelSubset_Id]) REFERENCES [LantavoJobPanelSubsets] ([Id]);
GO
ALTER TABLE [LantavoJobTemplates] ADD CONSTRAINT [LantavoJobTemplate_JobItem] FOREIGN KEY ([JobItem_Id]) REFERENCES [LantavoJobItems] ([Id]);
GO

CREATE TABLE [LantavoJobItems] (
    [Id] integer NOT NULL,
    [JobType] integer NOT NULL,
    [JobTitle] nvarchar NULL,
    [JobOwner] nvarchar NULL,
    [JobCreatorType] integer NOT NULL,
    [PresetId] int NOT NULL,
    [MediaSizeGroup] int NOT NULL,
    [JobOrdering] int NOT NULL,
    [PrintSetting_NestingMode] int NOT NULL,
    [PrintSetting_MaximumHeight] float NOT NULL,
    [IsVisible] bit NOT NULL,
    [LastSubmittedAt] datetime NOT NULL,
    [JobPriority] int NOT NULL,
    [SecurePrintingMode] int NOT NULL,
    [SecurePrintingToken] nvarchar NULL,
    [SetCount] int NOT NULL,
    [SetCollate] bit NOT NULL,
    [DoPrintJobSeparator] bit NOT NULL,
    [DoPrintSetSeparator] bit NOT NULL,
    [ReverseImportOrder] bit NOT NULL,
    [AccountingSetting_Id] integer NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([AccountingSetting_Id]) REFERENCES [LantavoAccountingSettings] ([Id])
);
GO
CREATE TABLE [LantavoAccountingSettings] (
    [Id] integer NOT NULL,
    [UserSid] nvarchar NULL,
    PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoAccountingValues] (
    [Id] integer NOT NULL,
    [TagId] int NOT NULL,
    [Value] nvarchar NULL,
    [LantavoAccountingSetting_Id] integer NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([LantavoAccountingSetting_Id]) REFERENCES [LantavoAccountingSettings] ([Id])
);
GO
CREATE TABLE [LantavoJobFiles] (
    [Id] integer NOT NULL,
    [DisplayName] nvarchar NULL,
    [OriginalFileName] nvarchar NULL,
    [HashCode] nvarchar NULL,
    [FileIndex] smallint NOT NULL,
    [FileDetail_Id] integer NULL,
    [JobItem_Id] integer NULL,
    [ScanSetting_Id] integer NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([FileDetail_Id]) REFERENCES [LantavoFileDetails] ([Id]),
    FOREIGN KEY ([JobItem_Id]) REFERENCES [LantavoJobItems] ([Id]),
    FOREIGN KEY ([ScanSetting_Id]) REFERENCES [LantavoScanSettings] ([Id])
);
GO
CREATE TABLE [LantavoFileDetails] (
    [Id] integer NOT NULL,
    [HashCode] nvarchar NULL,
    [OriginalFileName] nvarchar NULL,
    [FilePoolFileName] nvarchar NULL,
    [FilePoolFileLastModified] datetime NOT NULL,
    [FileSizeInBytes] integer NOT NULL,
    [FileType] int NOT NULL,
    [ImageDataFormat] int NOT NULL,
    [DownloadFilePath] nvarchar NULL,
    [DownloadingSourceFile] bit NOT NULL,
    [UploaderClientId] uniqueidentifier NOT NULL,
    [LocationType] int NOT NULL,
    PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoPageDetails] (
    [Id] integer NOT NULL,
    [PageIndex] int NOT NULL,
    [Title] nvarchar NULL,
    [Copies] int NOT NULL,
    [Coverage] float NOT NULL,
    [PreviewImageFile] nvarchar NULL,
    [ScanPassCache] nvarchar NULL,
    [ColorMode] int NOT NULL,
    [Size_Width] float NOT NULL,
    [Size_Height] float NOT NULL,
    [InkedArea_Position_Left] float NOT NULL,
    [InkedArea_Position_Top] float NOT NULL,
    [InkedArea_Size_Width] float NOT NULL,
    [InkedArea_Size_Height] float NOT NULL,
    [LegendLocation] int NOT NULL,
    [PageGraphicsEngineError_ExceptionNumber] int NOT NULL,
    [PageGraphicsEngineError_ExceptionMessage] nvarchar NULL,
    [HasRasterContents] bit NULL,
    [HasVectorContents] bit NULL,
    [TargetResolution] float NULL,
    [IsMergeControlSeen] bit NULL,
    [IsNoNegativeMotion] bit NULL,
    [DocumentSize_Position_Left] float NULL,
    [DocumentSize_Position_Top] float NULL,
    [DocumentSize_Size_Width] float NULL,
    [DocumentSize_Size_Height] float NULL,
    [SizePixel_Width] integer NULL,
    [SizePixel_Height] integer NULL,
    [InkedAreaPixel_Position_Left] integer NULL,
    [InkedAreaPixel_Position_Top] integer NULL,
    [InkedAreaPixel_Size_Width] integer NULL,
    [InkedAreaPixel_Size_Height] integer NULL,
    [BitsPerSample] tinyint NULL,
    [Resolution_HorizontalDpi] float NULL,
    [Resolution_VerticalDpi] float NULL,
    [Resolution_AspectRatio] float NULL,
    [ResolutionIsGuessed] bit NULL,
    [Discriminator] nvarchar NOT NULL,
    [FileDetail_Id] integer NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([FileDetail_Id]) REFERENCES [LantavoFileDetails] ([Id])
);
GO
CREATE TABLE [LantavoColorSpaceInfoes] (
    [Id] integer NOT NULL,
    [ColorSpace] int NOT NULL,
    [EmbeddedProfileAvailable] bit NOT NULL,
    [LantavoPageDetail_Id] integer NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([LantavoPageDetail_Id]) REFERENCES [LantavoPageDetails] ([Id])
);
GO
CREATE TABLE [LantavoFonts] (
    [Id] integer NOT NULL,
    [Name] nvarchar NULL,
    [ReplaceFontName] nvarchar NULL,
    [LantavoPdfPageDetail_Id] integer NULL,
    [LantavoPostscriptPageDetail_Id] integer NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([LantavoPdfPageDetail_Id]) REFERENCES [LantavoPageDetails] ([Id]),
    FOREIGN KEY ([LantavoPostscriptPageDetail_Id]) REFERENCES [LantavoPageDetails] ([Id])
);
GO
CREATE TABLE [LantavoJobPages] (
    [Id] integer NOT NULL,
    [PageIndex] int NOT NULL,
    [Title] nvarchar NULL,
    [DisplayName] nvarchar NULL,
    [DisplayNumber] int NOT NULL,
    [OrderIndex] int NOT NULL,
    [IsInkedArea] bit NOT NULL,
    [PlaceholderSetting_FileIndex] int NOT NULL,
    [JobFile_Id] integer NULL,
    [JobItem_Id] integer NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([JobFile_Id]) REFERENCES [LantavoJobFiles] ([Id]),
    FOREIGN KEY ([JobItem_Id]) REFERENCES [LantavoJobItems] ([Id])
);
GO
CREATE TABLE [LantavoJobAreas] (
    [Id] integer NOT NULL,
    [DisplayName] nvarchar NULL,
    [DisplayNumber] int NOT NULL,
    [TargetId] integer NOT NULL,
    [UsedTargetId] integer NOT NULL,
    [MediaIdentifier_MediaGroupId] int NOT NULL,
    [MediaIdentifier_MediaId] integer NOT NULL,
    [MediaIdentifier_MediaVersionId] integer NOT NULL,
    [MediaIdentifier_ColorantType] int NOT NULL,
    [MediaIdentifier_TagId] integer NOT NULL,
    [MediaIdentifier_TagType] int NOT NULL,
    [PrintModeIdentifier_PrintModeId] int NOT NULL,
    [PrintModeIdentifier_PrintModeVersionId] int NOT NULL,
    [PrintModeIdentifier_TagId] integer NOT NULL,
    [PrintModeIdentifier_TagType] int NOT NULL,
    [UsedMediaIdentifier_MediaGroupId] int NOT NULL,
    [UsedMediaIdentifier_MediaId] integer NOT NULL,
    [UsedMediaIdentifier_MediaVersionId] integer NOT NULL,
    [UsedMediaIdentifier_ColorantType] int NOT NULL,
    [UsedMediaIdentifier_TagId] integer NOT NULL,
    [UsedMediaIdentifier_TagType] int NOT NULL,
    [UsedPrintModeIdentifier_PrintModeId] int NOT NULL,
    [UsedPrintModeIdentifier_PrintModeVersionId] int NOT NULL,
    [UsedPrintModeIdentifier_TagId] integer NOT NULL,
    [UsedPrintModeIdentifier_TagType] int NOT NULL,
    [UseDefaultMedia] bit NOT NULL,
    [RequestedFeederMediaSizeId] int NOT NULL,
    [RequestedFeederType] int NOT NULL,
    [NeededMediaSizeId] int NOT NULL,
    [StampId] integer NOT NULL,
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
    [ScalingSetting_Id] integer NOT NULL,
    [ScalingSetting_ScaleBy] int NOT NULL,
    [ScalingSetting_Factor] float NOT NULL,
    [ScalingSetting_PageSizeId] int NOT NULL,
    [ScalingSetting_Width] float NOT NULL,
    [ScalingSetting_Height] float NOT NULL,
    [ScalingSetting_DoFitToPlacementPage] bit NOT NULL,
    [PlacementSetting_Id] integer NOT NULL,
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
    [Label_Text] nvarchar NULL,
    [Watermark_Dummy] nvarchar NULL,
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
    [UnitaryMediaInfoSubset_Identifier_MediaId] integer NOT NULL,
    [UnitaryMediaInfoSubset_Identifier_MediaVersionId] integer NOT NULL,
    [UnitaryMediaInfoSubset_Identifier_ColorantType] int NOT NULL,
    [UnitaryMediaInfoSubset_Identifier_TagId] integer NOT NULL,
    [UnitaryMediaInfoSubset_Identifier_TagType] int NOT NULL,
    [UnitaryMediaInfoSubset_DisplayName] nvarchar NULL,
    [UnitaryMediaInfoSubset_MediaType_MediaTypeParameter] nvarchar NULL,
    [UnitaryMediaInfoSubset_MediaType_MediaSubTypeParameter] nvarchar NULL,
    [UnitaryMediaInfoSubset_Creator] int NOT NULL,
    [UnitaryMediaInfoSubset_IsFavorite] bit NOT NULL,
    [UnitaryMediaInfoSubset_IsLoaded] bit NOT NULL,
    [UnitaryMediaInfoSubset_Order] int NOT NULL,
    [UnitaryMediaInfoSubset_PhysicalPath] nvarchar NULL,
    [HpglSetting_Id] integer NULL,
    [JobPage_Id] integer NULL,
    [PrintQualitySetting_Id] integer NULL,
    [PsSetting_Id] integer NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([HpglSetting_Id]) REFERENCES [LantavoHpglSettings] ([Id]),
    FOREIGN KEY ([JobPage_Id]) REFERENCES [LantavoJobPages] ([Id]),
    FOREIGN KEY ([PrintQualitySetting_Id]) REFERENCES [LantavoPrintQualitySettings] ([Id]),
    FOREIGN KEY ([PsSetting_Id]) REFERENCES [LantavoPsSettings] ([Id])
);
GO
CREATE TABLE [LantavoHpglSettings] (
    [Id] integer NOT NULL,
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
    [AdditionalParameter] nvarchar NULL,
    PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoHpglPens] (
    [Id] integer NOT NULL,
    [PenNumber] int NOT NULL,
    [Width] float NOT NULL,
    [Color_ValueR] smallint NOT NULL,
    [Color_ValueG] smallint NOT NULL,
    [Color_ValueB] smallint NOT NULL,
    [LantavoHpglSetting_Id] integer NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([LantavoHpglSetting_Id]) REFERENCES [LantavoHpglSettings] ([Id])
);
GO
CREATE TABLE [LantavoJobPanels] (
    [Id] integer NOT NULL,
    [DisplayName] nvarchar NULL,
    [DisplayNumber] int NOT NULL,
    [Copies] int NOT NULL,
    [Rectangle_Position_Left] float NOT NULL,
    [Rectangle_Position_Top] float NOT NULL,
    [Rectangle_Size_Width] float NOT NULL,
    [Rectangle_Size_Height] float NOT NULL,
    [JobArea_Id] integer NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([JobArea_Id]) REFERENCES [LantavoJobAreas] ([Id])
);
GO
CREATE TABLE [LantavoJobObjects] (
    [Id] integer NOT NULL,
    [Status] integer NOT NULL,
    [WaitingReason] int NOT NULL,
    [SetNumber] int NOT NULL,
    [CopyNumber] int NOT NULL,
    [FinishedAt] datetime NULL,
    [AttachedTargetId] integer NOT NULL,
    [PrintTaskId] integer NOT NULL,
    [UsedFeederMediaSizeId] int NOT NULL,
    [EffectiveRotation] int NOT NULL,
    [UsedMonochromeColorant] int NOT NULL,
    [CostTrackingData_Id] integer NULL,
    [JobPanel_Id] integer NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([CostTrackingData_Id]) REFERENCES [LantavoCostTrackingDatas] ([Id]),
    FOREIGN KEY ([JobPanel_Id]) REFERENCES [LantavoJobPanels] ([Id])
);
GO
CREATE TABLE [LantavoCostTrackingDatas] (
    [Id] integer NOT NULL,
    [Coverage] float NOT NULL,
    [NonwhiteCoverage] float NOT NULL,
    [Wastage] float NOT NULL,
    [RollWidth] float NOT NULL,
    [LastPrintedAt] datetime NULL,
    PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoPlaneCoverages] (
    [Id] integer NOT NULL,
    [PlaneColor] int NOT NULL,
    [Coverage] float NOT NULL,
    [LantavoCostTrackingData_Id] integer NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([LantavoCostTrackingData_Id]) REFERENCES [LantavoCostTrackingDatas] ([Id])
);
GO
CREATE TABLE [LantavoPrintQualitySettings] (
    [Id] integer NOT NULL,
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
    [FilterChainBlack_Id] integer NULL,
    [FilterChainCmyk_Id] integer NULL,
    [FilterChainGray_Id] integer NULL,
    [FilterChainLab_Id] integer NULL,
    [FilterChainRgb_Id] integer NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([FilterChainBlack_Id]) REFERENCES [LantavoFilterChains] ([Id]),
    FOREIGN KEY ([FilterChainCmyk_Id]) REFERENCES [LantavoFilterChains] ([Id]),
    FOREIGN KEY ([FilterChainGray_Id]) REFERENCES [LantavoFilterChains] ([Id]),
    FOREIGN KEY ([FilterChainLab_Id]) REFERENCES [LantavoFilterChains] ([Id]),
    FOREIGN KEY ([FilterChainRgb_Id]) REFERENCES [LantavoFilterChains] ([Id])
);
GO
CREATE TABLE [LantavoFilterChains] (
    [Id] integer NOT NULL,
    [Discriminator] nvarchar NOT NULL,
    [AutoThreshold_Id] integer NULL,
    [BlackWhitePoint_Id] integer NULL,
    [ColorExchange_Id] integer NULL,
    [GammaAdjust_Id] integer NULL,
    [GreyCorrection_Id] integer NULL,
    [ModifyMonochrome_Id] integer NULL,
    [SharpSmooth_Id] integer NULL,
    [SnapBlackWhite_Id] integer NULL,
    [SnapGrey_Id] integer NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([AutoThreshold_Id]) REFERENCES [LantavoFilterAutoThresholds] ([Id]),
    FOREIGN KEY ([BlackWhitePoint_Id]) REFERENCES [LantavoFilterBlackWhitePoints] ([Id]),
    FOREIGN KEY ([ColorExchange_Id]) REFERENCES [LantavoFilterColorExchanges] ([Id]),
    FOREIGN KEY ([GammaAdjust_Id]) REFERENCES [LantavoFilterGammaAdjusts] ([Id]),
    FOREIGN KEY ([GreyCorrection_Id]) REFERENCES [LantavoFilterGreyCorrections] ([Id]),
    FOREIGN KEY ([ModifyMonochrome_Id]) REFERENCES [LantavoFilterModifyMonochromes] ([Id]),
    FOREIGN KEY ([SharpSmooth_Id]) REFERENCES [LantavoFilterSharpSmooths] ([Id]),
    FOREIGN KEY ([SnapBlackWhite_Id]) REFERENCES [LantavoFilterSnapBlackWhites] ([Id]),
    FOREIGN KEY ([SnapGrey_Id]) REFERENCES [LantavoFilterSnapGreys] ([Id])
);
GO
CREATE TABLE [LantavoFilterAutoThresholds] (
    [Id] integer NOT NULL,
    [Active] bit NOT NULL,
    [Radius] float NOT NULL,
    [RadiusIsPixel] bit NOT NULL,
    [ChopBlack] float NOT NULL,
    [ChopWhite] float NOT NULL,
    [MaximumBlack] float NOT NULL,
    [MinimumWhite] float NOT NULL,
    [Offset] float NOT NULL,
    [DifferenceFactor] float NOT NULL,
    PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoFilterBlackWhitePoints] (
    [Id] integer NOT NULL,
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
    PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoFilterColorExchanges] (
    [Id] integer NOT NULL,
    [Active] bit NOT NULL,
    PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoColorExchanges] (
    [Id] integer NOT NULL,
    [SourceColor_ValueL] tinyint NOT NULL,
    [SourceColor_ValueA] smallint NOT NULL,
    [SourceColor_ValueB] smallint NOT NULL,
    [TargetColor_ValueL] tinyint NOT NULL,
    [TargetColor_ValueA] smallint NOT NULL,
    [TargetColor_ValueB] smallint NOT NULL,
    [ExchangeRadius] float NOT NULL,
    [LantavoFilterColorExchange_Id] integer NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([LantavoFilterColorExchange_Id]) REFERENCES [LantavoFilterColorExchanges] ([Id])
);
GO
CREATE TABLE [LantavoFilterGammaAdjusts] (
    [Id] integer NOT NULL,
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
    PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoFilterGreyCorrections] (
    [Id] integer NOT NULL,
    [Active] bit NOT NULL,
    PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoGreyCorrections] (
    [Id] integer NOT NULL,
    [Value_Value0] smallint NOT NULL,
    [Value_Value1] smallint NOT NULL,
    [Value_Value2] smallint NOT NULL,
    [Value_Value3] smallint NOT NULL,
    [LantavoFilterGreyCorrection_Id] integer NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([LantavoFilterGreyCorrection_Id]) REFERENCES [LantavoFilterGreyCorrections] ([Id])
);
GO
CREATE TABLE [LantavoFilterModifyMonochromes] (
    [Id] integer NOT NULL,
    [Despeckle_Active] bit NOT NULL,
    [Despeckle_AllPixelNeighbors] bit NOT NULL,
    [Despeckle_FilterSize] float NOT NULL,
    [Despeckle_RelativeAreaSize] float NOT NULL,
    [HoleFilling_Active] bit NOT NULL,
    [HoleFilling_AllPixelNeighbors] bit NOT NULL,
    [HoleFilling_FilterSize] float NOT NULL,
    [HoleFilling_RelativeAreaSize] float NOT NULL,
    [Invert] bit NOT NULL,
    PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoFilterSharpSmooths] (
    [Id] integer NOT NULL,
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
    PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoFilterSnapBlackWhites] (
    [Id] integer NOT NULL,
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
    PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoFilterSnapGreys] (
    [Id] integer NOT NULL,
    [InputSaturationLow] float NOT NULL,
    [InputSaturationHigh] float NOT NULL,
    [OutputSaturationLow] float NOT NULL,
    [OutputSaturationHigh] float NOT NULL,
    [OutputSaturationMaximum] float NOT NULL,
    PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoPsSettings] (
    [Id] integer NOT NULL,
    [ApplyTransparency] bit NOT NULL,
    [MinFeatureSize] int NOT NULL,
    [MinLineWidth] int NOT NULL,
    [NoInterpolation] bit NOT NULL,
    [DitherPPI] int NOT NULL,
    [ScreenFrequency] int NOT NULL,
    [DitherMode] int NOT NULL,
    [ShowAnnotations] bit NOT NULL,
    PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoScanSettings] (
    [Id] integer NOT NULL,
    [ScanStatus] integer NOT NULL,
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
    [TopLabel] nvarchar NULL,
    [StampId] int NOT NULL,
    [FileFormatOutputSetting_Id] integer NOT NULL,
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
    [FileName] nvarchar NULL,
    [FileNameForTemplate] nvarchar NULL,
    [FullFilename] nvarchar NULL,
    [FileDestinationFolder] nvarchar NULL,
    [FileMailboxId] int NOT NULL,
    [DoMultipage] bit NOT NULL,
    [DoIncrementFileName] bit NOT NULL,
    [RecipientEmail] nvarchar NULL,
    [ResultingFileSize] integer NOT NULL,
    [FinishedAt] datetime NULL,
    [ScanQuality_Id] integer NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([ScanQuality_Id]) REFERENCES [LantavoScanQualitySettings] ([Id])
);
GO
CREATE TABLE [LantavoScanQualitySettings] (
    [Id] integer NOT NULL,
    [FilterChainColor_Id] integer NULL,
    [FilterChainMono_Id] integer NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([FilterChainColor_Id]) REFERENCES [LantavoFilterChains] ([Id]),
    FOREIGN KEY ([FilterChainMono_Id]) REFERENCES [LantavoFilterChains] ([Id])
);
GO
CREATE TABLE [LantavoSetupStringKeyValues] (
    [Id] integer NOT NULL,
    [Key] nvarchar NULL,
    [Value] nvarchar NULL,
    PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoSetupStringDatas] (
    [Id] integer NOT NULL,
    [SetupString] nvarchar NULL,
    PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoJobItemSubsets] (
    [Id] integer NOT NULL,
    [JobType] integer NOT NULL,
    [JobTitle] nvarchar NULL,
    [DisplayName] nvarchar NULL,
    [DisplayNumber] int NOT NULL,
    [JobOwner] nvarchar NULL,
    [JobCreatorType] integer NOT NULL,
    [UserSid] nvarchar NULL,
    [AccountingProject] nvarchar NULL,
    [AccountingDepartment] nvarchar NULL,
    [JobPriority] int NOT NULL,
    [SecurePrintingMode] int NOT NULL,
    [SecurePrintingToken] nvarchar NULL,
    [LastSubmittedAt] datetime NOT NULL,
    PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoJobFileSubsets] (
    [Id] integer NOT NULL,
    [FileFingerprint] nvarchar NULL,
    [FilePoolFileName] nvarchar NULL,
    [FileSizeInBytes] integer NOT NULL,
    [ScanStatus] integer NOT NULL,
    [ScanFinishedAt] datetime NULL,
    [ScanFileName] nvarchar NULL,
    [JobItemSubset_Id] integer NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([JobItemSubset_Id]) REFERENCES [LantavoJobItemSubsets] ([Id])
);
GO
CREATE TABLE [LantavoJobPageSubsets] (
    [Id] integer NOT NULL,
    [JobFileSubset_Id] integer NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([JobFileSubset_Id]) REFERENCES [LantavoJobFileSubsets] ([Id])
);
GO
CREATE TABLE [LantavoJobAreaSubsets] (
    [Id] integer NOT NULL,
    [TargetId] integer NOT NULL,
    [UsedTargetId] integer NOT NULL,
    [JobPageSubset_Id] integer NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([JobPageSubset_Id]) REFERENCES [LantavoJobPageSubsets] ([Id])
);
GO
CREATE TABLE [LantavoJobPanelSubsets] (
    [Id] integer NOT NULL,
    [JobAreaSubset_Id] integer NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([JobAreaSubset_Id]) REFERENCES [LantavoJobAreaSubsets] ([Id])
);
GO
CREATE TABLE [LantavoJobObjectSubsets] (
    [Id] integer NOT NULL,
    [Status] integer NOT NULL,
    [WaitingReason] int NOT NULL,
    [FinishedAt] datetime NULL,
    [OverallProgress] float NOT NULL,
    [JobPanelSubset_Id] integer NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([JobPanelSubset_Id]) REFERENCES [LantavoJobPanelSubsets] ([Id])
);
GO
CREATE TABLE [LantavoTags] (
    [Id] int NOT NULL,
    [BaseIndex] int NOT NULL,
    [DisplayName] nvarchar NULL,
    [LocalizationKey] nvarchar NULL,
    [Description] nvarchar NULL,
    [IsActive] bit NOT NULL,
    [IsVisible] bit NOT NULL,
    [IsPrivate] bit NOT NULL,
    [Order] int NOT NULL,
    [UserSid] nvarchar NULL,
    [TagType] int NOT NULL,
    [GraphicsMode] nvarchar NULL,
    [QualityMode] nvarchar NULL,
    [Discriminator] nvarchar NOT NULL,
    PRIMARY KEY ([Id])
);
GO
CREATE TABLE [LantavoJobTemplates] (
    [Id] uniqueidentifier NOT NULL,
    [TemplateType] int NOT NULL,
    [DisplayName] nvarchar NULL,
    [ClientId] uniqueidentifier NOT NULL,
    [JobItem_Id] integer NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([JobItem_Id]) REFERENCES [LantavoJobItems] ([Id])
);
GO

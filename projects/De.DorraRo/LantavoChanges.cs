namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// What changed on the server; clients re-fetch what is flagged. Names that mean the same change share one value.
    /// </summary>
    [Flags]
    [DataContract]
    public enum LantavoChanges : long
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Accounting = 1L << 0,
        [EnumMember]
        AdPageSizeEntryChanged = 1L << 1,
        [EnumMember]
        AdPageSizeGroupEntryChanged = 1L << 2,
        [EnumMember]
        AdPageSizeMainGroupEntryChanged = 1L << 3,
        [EnumMember]
        AllFixedQueues = 1L << 4,
        [EnumMember]
        AvailablePrinter = 1L << 5,
        [EnumMember]
        ColorProfileChanged = 1L << 6,
        [EnumMember]
        Component = 1L << 7,
        [EnumMember]
        DomainConnectionState = 1L << 8,
        [EnumMember]
        EmailPrintPresetChanged = 1L << 9,
        [EnumMember]
        FileFormatOutputPresets = 1L << 10,
        [EnumMember]
        FoldingPreset = 1L << 11,
        [EnumMember]
        HotFolderPresetChanged = 1L << 12,
        [EnumMember]
        JobManagerChanged = 1L << 13,
        [EnumMember]
        LantavoHpglPresetManager = 1L << 14,
        [EnumMember]
        LantavoImagePresetManager = 1L << 15,
        [EnumMember]
        LantavoPsPresetChanged = 1L << 16,
        [EnumMember]
        LantavoTagMedia = 1L << 17,
        [EnumMember]
        LantavoTagPrintMode = 1L << 18,
        [EnumMember]
        Mailboxes = 1L << 19,
        [EnumMember]
        Media = 1L << 20,
        [EnumMember]
        MediaSize = 1L << 21,
        [EnumMember]
        NotificationConfigurationChanged = 1L << 22,
        [EnumMember]
        NotificationPlaceholdersChanged = 1L << 23,
        [EnumMember]
        PageSizeGroupHelperUpdate = 1L << 25,
        [EnumMember]
        PageSizeHelperUpdate = 1L << 26,
        [EnumMember]
        PageSizeMainGroupUpdate = 1L << 27,
        [EnumMember]
        PendingJobs = 1L << 28,
        [EnumMember]
        PrintQualityPresetChanged = 1L << 29,
        [EnumMember]
        PrintService = 1L << 30,
        [EnumMember]
        Printer = 1L << 31,
        [EnumMember]
        ScalingPlacement = 1L << 32,
        [EnumMember]
        Scan = 1L << 33,
        [EnumMember]
        ScanQualityPreset = 1L << 34,
        [EnumMember]
        ServerStatus = 1L << 35,
        [EnumMember]
        ServiceAccountingTierEntrys = 1L << 36,
        [EnumMember]
        ServicePsPreset = 1L << 37,
        [EnumMember]
        SettingsDomain = 1L << 39,
        [EnumMember]
        StampPreset = 1L << 40,
        [EnumMember]
        StoredJobs = 1L << 41,
        [EnumMember]
        TechnicalLabelPresetChanged = 1L << 42,
        [EnumMember]
        Templates_Changed = 1L << 43,
        [EnumMember]
        UserClientPublicServerMasterKey = 1L << 44,
        [EnumMember]
        Users = 1L << 46,
        [EnumMember]
        ScanCounter = 1L << 47,
        [EnumMember]
        ScannerFirmware = 1L << 48,
        [EnumMember]
        SystemSetting = 1L << 49,
        PrintServices = PrintService,
        ServerStatusChanged = ServerStatus,
        UpdateTemplates = Templates_Changed,
        OnlyTargets = Printer,
        SessionSalt = Accounting,
        Userinfo = Users,
    }
}

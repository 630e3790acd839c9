namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// What a file interaction (transfer of a file between client and server) is for. Names used by client and server for the same purpose share one value.
    /// </summary>
    [DataContract]
    public enum LantavoInteractionCategory
    {
        [EnumMember]
        FileForAdd,
        [EnumMember]
        AddFileAsTemplate,
        [EnumMember]
        AddFileInExtendedFileSizeDetectionInClient,
        [EnumMember]
        AddFileWithOfflineSizeDetection,
        [EnumMember]
        AddFileWithoutFileSizeDetection,
        [EnumMember]
        ExtendedFileSizeDetection,
        [EnumMember]
        ExtendedFileDetectionNoJobObjectModifications,
        [EnumMember]
        AddOrUpdateFontStamp,
        [EnumMember]
        AddOrUpdateImageStamp,
        [EnumMember]
        ImageDownload,
        [EnumMember]
        ClientPreview,
        [EnumMember]
        GraphicsEnginePackage,
        [EnumMember]
        IccData,
        [EnumMember]
        LantavoJobTransport,
        [EnumMember]
        LantavoPreviewFileTransport,
        [EnumMember]
        MailboxTransfer,
        [EnumMember]
        MediaPackage,
        [EnumMember]
        PrintSet,
        [EnumMember]
        PrinterPackage,
        [EnumMember]
        UpdatePackage,
        FileAdd = FileForAdd,
        AddFileAsFirstTemplate = FileForAdd,
        JobFileForAdding = FileForAdd,
        AddFileWithoutSizeDetection = AddFileWithoutFileSizeDetection,
        AddWithoutSizeDetection = AddFileWithoutFileSizeDetection,
        FileAddAndExtendedFileDetection = AddFileWithoutFileSizeDetection,
        ExtendedFileDetection = ExtendedFileSizeDetection,
        StampImage = AddOrUpdateImageStamp,
        ImageForStamp = ImageDownload,
        GraphicsEngine = GraphicsEnginePackage,
        GffPreviewDownloadFromServer = ClientPreview,
        IccProfile = IccData,
    }
}

namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The kinds of clients that connect to the server; combinable. A print service, the client that hosts printers, is
    /// PrinterHosting (also named LocalPrinter).
    /// </summary>
    [DataContract]
    [Flags]
    public enum LantavoClientTypes : long
    {
        [EnumMember]
        Undefined = 0,
        [EnumMember]
        Invalid = 1L << 0,
        [EnumMember]
        Native = 1L << 1,
        [EnumMember]
        RichClient = 1L << 2,
        [EnumMember]
        TouchClient = 1L << 3,
        [EnumMember]
        TouchGuestClient = 1L << 4,
        [EnumMember]
        WindowsDesktopApp = 1L << 5,
        [EnumMember]
        Panel = 1L << 6,
        [EnumMember]
        Admin = 1L << 7,
        [EnumMember]
        Administrator = 1L << 8,
        [EnumMember]
        LantavoAdministrator = 1L << 9,
        [EnumMember]
        SuperUserClient = 1L << 10,
        [EnumMember]
        LantavoMonitor = 1L << 11,
        [EnumMember]
        LantavoJobMonitor = 1L << 12,
        [EnumMember]
        TrayNotifier = 1L << 13,
        [EnumMember]
        Installer = 1L << 14,
        [EnumMember]
        UpdateClient = 1L << 15,
        [EnumMember]
        Server = 1L << 16,
        [EnumMember]
        AerysServer = 1L << 17,
        [EnumMember]
        Workflow = 1L << 18,
        [EnumMember]
        WebApplication = 1L << 19,
        [EnumMember]
        AppPortal = 1L << 20,
        [EnumMember]
        MobileApp = 1L << 21,
        [EnumMember]
        IOS = 1L << 22,
        [EnumMember]
        WebSender = 1L << 23,
        [EnumMember]
        HotFolder = 1L << 24,
        [EnumMember]
        HotFolders = 1L << 25,
        [EnumMember]
        EmailService = 1L << 26,
        [EnumMember]
        FileSink = 1L << 27,
        [EnumMember]
        ReceiveFile = 1L << 28,
        [EnumMember]
        IppService = 1L << 29,
        [EnumMember]
        LprService = 1L << 30,
        [EnumMember]
        WindowsDriver = 1L << 31,
        [EnumMember]
        WindowsAndHpIppDriver = 1L << 32,
        [EnumMember]
        LinuxDriver = 1L << 33,
        LocalPrinter = PrinterHosting,
        [EnumMember]
        PrinterHosting = 1L << 35,
        [EnumMember]
        PrinterService = 1L << 36,
        [EnumMember]
        PRINT_PROVIDER = 1L << 37,
        [EnumMember]
        NotSpooled = 1L << 38,
        [EnumMember]
        HardwareSender = 1L << 39,
        [EnumMember]
        HPGLSender = 1L << 40,
        [EnumMember]
        PDFSender = 1L << 41,
        [EnumMember]
        PNGSender = 1L << 42,
        [EnumMember]
        TiffSender = 1L << 43,
        [EnumMember]
        PostscriptSender = 1L << 44,
        [EnumMember]
        PrintStreamSender = 1L << 45,
        [EnumMember]
        StructuredContent = 1L << 46,
        [EnumMember]
        GraphicsClient = 1L << 47,
        [EnumMember]
        ImageClient = 1L << 48,
        [EnumMember]
        PrintProNet = 1L << 49,
        [EnumMember]
        Scanner = 1L << 50,
        [EnumMember]
        ScanStation = 1L << 51,
        [EnumMember]
        DynamicOpenApiImportClient = 1L << 52,
        [EnumMember]
        DynamicOpenApiExportClient = 1L << 53,
        [EnumMember]
        Diginav = 1L << 54,
        [EnumMember]
        Zenlevel = 1L << 55,
        [EnumMember]
        Rcc = 1L << 56,
        [EnumMember]
        Uc = 1L << 57,
        [EnumMember]
        Window = 1L << 58,
        [EnumMember]
        Job = 1L << 59,
        [EnumMember]
        JobCommunication = 1L << 60,
        [EnumMember]
        Clean = 1L << 61,
        [EnumMember]
        All = long.MaxValue
    }
}

namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Kinds of jobs. Names that mean the same kind share one value; the Job*/Bw names combine a kind with its colour.
    /// </summary>
    [Flags]
    [DataContract]
    public enum LantavoJobTypes : long
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Unknown = 1L << 0,
        [EnumMember]
        Print = 1L << 1,
        [EnumMember]
        Copy = 1L << 2,
        [EnumMember]
        Scan = 1L << 3,
        [EnumMember]
        Mail = 1L << 4,
        [EnumMember]
        Upload = 1L << 5,
        [EnumMember]
        CopyPrint = 1L << 6,
        [EnumMember]
        Export = 1L << 7,
        [EnumMember]
        CopyExport = 1L << 8,
        [EnumMember]
        Store = 1L << 9,
        [EnumMember]
        WorkflowItem = 1L << 10,
        [EnumMember]
        Template = 1L << 11,
        [EnumMember]
        OnTheFly = 1L << 12,
        [EnumMember]
        Master = 1L << 13,
        [EnumMember]
        TestPrint = 1L << 14,
        [EnumMember]
        RepeatLastPrint = 1L << 15,
        [EnumMember]
        ScanOnly = 1L << 16,
        [EnumMember]
        UserCoverPageCreation = 1L << 17,
        [EnumMember]
        PlatePrep = 1L << 18,
        [EnumMember]
        Proof = 1L << 19,
        [EnumMember]
        PublicDecoder = 1L << 20,
        [EnumMember]
        ColorMeasurement = 1L << 21,
        [EnumMember]
        Stamper = 1L << 22,
        [EnumMember]
        Engraver = 1L << 23,
        [EnumMember]
        Pdf = 1L << 24,
        [EnumMember]
        Txt = 1L << 25,
        [EnumMember]
        Cgmf = 1L << 26,
        [EnumMember]
        Tiff = 1L << 27,
        [EnumMember]
        AOI_PRINT = 1L << 28,
        [EnumMember]
        Archiving = 1L << 29,
        [EnumMember]
        BMessage = 1L << 30,
        [EnumMember]
        Color = 1L << 31,
        [EnumMember]
        Mono = 1L << 32,
        [EnumMember]
        ConcurrentPrint = 1L << 33,
        [EnumMember]
        Copy1To2 = 1L << 34,
        [EnumMember]
        Copy2To1 = 1L << 35,
        [EnumMember]
        CopyAndScan = 1L << 36,
        [EnumMember]
        CopyToFile = 1L << 37,
        [EnumMember]
        DocumentRestricted = 1L << 38,
        [EnumMember]
        Estimate = 1L << 39,
        [EnumMember]
        Fax = 1L << 40,
        [EnumMember]
        Folder = 1L << 41,
        [EnumMember]
        ImageCopy = 1L << 42,
        [EnumMember]
        ImageProFilesRename = JobFileRenaming,
        [EnumMember]
        ImprovedNest = 1L << 44,
        [EnumMember]
        IpScanJob = Scan,
        [EnumMember]
        JLRP134 = 1L << 46,
        [EnumMember]
        JobCalibrationSheet = 1L << 47,
        [EnumMember]
        JobFileRenaming = 1L << 48,
        [EnumMember]
        JobInfoSheet = 1L << 49,
        [EnumMember]
        Mirror = 1L << 50,
        [EnumMember]
        Placeholder = 1L << 51,
        [EnumMember]
        PlotStreaming = 1L << 52,
        [EnumMember]
        Queue = 1L << 53,
        [EnumMember]
        R2C = 1L << 54,
        [EnumMember]
        Replay = 1L << 55,
        [EnumMember]
        RouterJob = 1L << 56,
        [EnumMember]
        ScanOrder = 1L << 57,
        [EnumMember]
        ScanToFile = 1L << 58,
        [EnumMember]
        Send = 1L << 59,
        [EnumMember]
        SubJob = 1L << 60,
        JobPrint = Print,
        JobCopy = Copy,
        JobScan = Scan,
        Email = Mail,
        Stored = Store,
        [EnumMember]
        JobColorPrint = Print | Color,
        [EnumMember]
        JobColorCopy = Copy | Color,
        [EnumMember]
        JobColorScan = Scan | Color,
        [EnumMember]
        CopyBw = Copy | Mono,
        [EnumMember]
        Copy1To2Bw = Copy1To2 | Mono,
        [EnumMember]
        Copy2To1Bw = Copy2To1 | Mono,
        [EnumMember]
        AnyScan = Scan | ScanOnly | ScanToFile | IpScanJob | CopyAndScan,
        [EnumMember]
        ServerListFlags = Print | Copy | Scan | Mail | Upload | CopyPrint | Export | CopyExport | Store | WorkflowItem,
        [EnumMember]
        All = ~None,
    }
}

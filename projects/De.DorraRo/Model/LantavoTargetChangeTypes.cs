namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Changes of a target (printer or scanner).
    /// </summary>
    [DataContract]
    [Flags]
    public enum LantavoTargetChangeTypes : long
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        Added = 1L << 0,

        [EnumMember]
        Availability = 1L << 1,

        [EnumMember]
        BidiStateChanged = 1L << 2,

        [EnumMember]
        Changed = 1L << 3,

        [EnumMember]
        DbPropertyChanged = 1L << 4,

        [EnumMember]
        Deleted = 1L << 5,

        [EnumMember]
        DisplayNameChanged = 1L << 6,

        [EnumMember]
        EngineChanged = 1L << 7,

        [EnumMember]
        FolderChanged = 1L << 8,

        [EnumMember]
        General = 1L << 9,

        [EnumMember]
        HostName = 1L << 10,

        [EnumMember]
        HostPrinter = 1L << 11,

        [EnumMember]
        HostPrinterConnectionPropertyChange = 1L << 12,

        [EnumMember]
        HostPrinterConnectionTypeChange = 1L << 13,

        [EnumMember]
        HostPrinterSettingChanged = 1L << 14,

        [EnumMember]
        HostPrinterStateChange = 1L << 15,

        [EnumMember]
        InstalledPrinters = 1L << 16,

        [EnumMember]
        New = 1L << 17,

        [EnumMember]
        Online = 1L << 18,

        [EnumMember]
        PlacementChanged = 1L << 19,

        [EnumMember]
        PrinterChanged = 1L << 20,

        [EnumMember]
        PrinterErrorChanged = 1L << 21,

        [EnumMember]
        PrinterInformationChanged = 1L << 22,

        [EnumMember]
        PrinterObjectStateChanged = 1L << 23,

        [EnumMember]
        PrinterSelectionChanged = 1L << 24,

        [EnumMember]
        PrinterSide = 1L << 25,

        [EnumMember]
        PrinterSpecificSettings = 1L << 26,

        [EnumMember]
        PrinterStatusChanged = 1L << 27,

        [EnumMember]
        RemotePortNumber = 1L << 28,

        [EnumMember]
        Removed = 1L << 29,

        [EnumMember]
        ScannerData = 1L << 30,

        [EnumMember]
        State = 1L << 31,

        [EnumMember]
        TagsChanged = 1L << 32,

        [EnumMember]
        TcpipChanged = 1L << 33,

        [EnumMember]
        Unknown = 1L << 34,

        [EnumMember]
        Update = 1L << 35
    }
}

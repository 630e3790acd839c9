namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Document state of a scanner.
    /// </summary>
    [DataContract]
    public enum LantavoScannerDocumentStatus
    {
        [EnumMember]
        Unknown = 0,

        [EnumMember]
        Changed = 1,

        [EnumMember]
        Empty = 2,

        [EnumMember]
        EndOfMedia = 3,

        [EnumMember]
        Loaded = 4,

        [EnumMember]
        LoadedSheetsOverflowing = 5,

        [EnumMember]
        LoadedTooManySheets = 6,

        [EnumMember]
        Loading = 7,

        [EnumMember]
        NoDocument = 8,

        [EnumMember]
        Unrecognizeable = 9
    }
}

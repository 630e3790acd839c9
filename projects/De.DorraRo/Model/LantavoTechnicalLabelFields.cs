namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Fields printed in the technical label.
    /// </summary>
    [Flags]
    [DataContract]
    public enum LantavoTechnicalLabelFields
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Date = 1,
        [EnumMember]
        ProgramName = 1 << 1,
        [EnumMember]
        ProgramVersionHint = 1 << 2,
        [EnumMember]
        DpiScan = 1 << 3,
        [EnumMember]
        DpiPrint = 1 << 4,
        [EnumMember]
        DeviceScan = 1 << 5,
        [EnumMember]
        DevicePrint = 1 << 6,
        [EnumMember]
        AppliedFilter = 1 << 7,
        [EnumMember]
        ColorManagement = 1 << 8,
        [EnumMember]
        Scale = 1 << 9,
        [EnumMember]
        WorkstationName = 1 << 10,
        [EnumMember]
        JobNumber = 1 << 11,
        [EnumMember]
        JobOwner = 1 << 12,
        [EnumMember]
        JobTitle = 1 << 13,
        [EnumMember]
        Preset = 1 << 14,
        [EnumMember]
        Cost = 1 << 15,
        [EnumMember]
        PageSetCopyNumber = 1 << 16,
        [EnumMember]
        FileName = 1 << 17,
        [EnumMember]
        All = (1 << 18) - 1,
    }
}

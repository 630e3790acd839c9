namespace De.DorraRo
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The localized strings of the shared library (DorraRoResource.resx).
    /// </summary>
    public static class DorraRoResource
    {
        private static ResourceManager _resourceManager;

        /// <summary>
        /// The resource manager of the strings.
        /// </summary>
        public static ResourceManager ResourceManager
        {
            get { return _resourceManager ?? (_resourceManager = new ResourceManager("De.DorraRo.DorraRoResource", typeof(DorraRoResource).Assembly)); }
        }

        /// <summary>
        /// The culture of the strings (null: the current UI culture).
        /// </summary>
        public static CultureInfo Culture { get; set; }

        public static string ClassMemberNull
        {
            get { return ResourceManager.GetString("ClassMemberNull", Culture); }
        }

        public static string CommonPlaceholder_AccountingTagOne_Description
        {
            get { return ResourceManager.GetString("CommonPlaceholder_AccountingTagOne_Description", Culture); }
        }

        public static string CommonPlaceholder_AccountingTagOne_Name
        {
            get { return ResourceManager.GetString("CommonPlaceholder_AccountingTagOne_Name", Culture); }
        }

        public static string CommonPlaceholder_AccountingTagTwo_Description
        {
            get { return ResourceManager.GetString("CommonPlaceholder_AccountingTagTwo_Description", Culture); }
        }

        public static string CommonPlaceholder_AccountingTagTwo_Name
        {
            get { return ResourceManager.GetString("CommonPlaceholder_AccountingTagTwo_Name", Culture); }
        }

        public static string CommonPlaceholder_CounterAUnit_Description
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterAUnit_Description", Culture); }
        }

        public static string CommonPlaceholder_CounterAUnit_Name
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterAUnit_Name", Culture); }
        }

        public static string CommonPlaceholder_CounterA_Description
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterA_Description", Culture); }
        }

        public static string CommonPlaceholder_CounterA_Name
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterA_Name", Culture); }
        }

        public static string CommonPlaceholder_CounterBUnit_Description
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterBUnit_Description", Culture); }
        }

        public static string CommonPlaceholder_CounterBUnit_Name
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterBUnit_Name", Culture); }
        }

        public static string CommonPlaceholder_CounterB_Description
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterB_Description", Culture); }
        }

        public static string CommonPlaceholder_CounterB_Name
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterB_Name", Culture); }
        }

        public static string CommonPlaceholder_CounterCUnit_Description
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterCUnit_Description", Culture); }
        }

        public static string CommonPlaceholder_CounterCUnit_Name
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterCUnit_Name", Culture); }
        }

        public static string CommonPlaceholder_CounterC_Description
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterC_Description", Culture); }
        }

        public static string CommonPlaceholder_CounterC_Name
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterC_Name", Culture); }
        }

        public static string CommonPlaceholder_CounterDUnit_Description
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterDUnit_Description", Culture); }
        }

        public static string CommonPlaceholder_CounterDUnit_Name
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterDUnit_Name", Culture); }
        }

        public static string CommonPlaceholder_CounterD_Description
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterD_Description", Culture); }
        }

        public static string CommonPlaceholder_CounterD_Name
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterD_Name", Culture); }
        }

        public static string CommonPlaceholder_CounterEUnit_Description
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterEUnit_Description", Culture); }
        }

        public static string CommonPlaceholder_CounterEUnit_Name
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterEUnit_Name", Culture); }
        }

        public static string CommonPlaceholder_CounterE_Description
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterE_Description", Culture); }
        }

        public static string CommonPlaceholder_CounterE_Name
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterE_Name", Culture); }
        }

        public static string CommonPlaceholder_CounterFUnit_Description
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterFUnit_Description", Culture); }
        }

        public static string CommonPlaceholder_CounterFUnit_Name
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterFUnit_Name", Culture); }
        }

        public static string CommonPlaceholder_CounterF_Description
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterF_Description", Culture); }
        }

        public static string CommonPlaceholder_CounterF_Name
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterF_Name", Culture); }
        }

        public static string CommonPlaceholder_CounterGUnit_Description
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterGUnit_Description", Culture); }
        }

        public static string CommonPlaceholder_CounterGUnit_Name
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterGUnit_Name", Culture); }
        }

        public static string CommonPlaceholder_CounterG_Description
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterG_Description", Culture); }
        }

        public static string CommonPlaceholder_CounterG_Name
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CounterG_Name", Culture); }
        }

        public static string CommonPlaceholder_CurrentDate_Description
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CurrentDate_Description", Culture); }
        }

        public static string CommonPlaceholder_CurrentDate_Name
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CurrentDate_Name", Culture); }
        }

        public static string CommonPlaceholder_CurrentTime_Description
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CurrentTime_Description", Culture); }
        }

        public static string CommonPlaceholder_CurrentTime_Name
        {
            get { return ResourceManager.GetString("CommonPlaceholder_CurrentTime_Name", Culture); }
        }

        public static string CommonPlaceholder_DateTime_Description
        {
            get { return ResourceManager.GetString("CommonPlaceholder_DateTime_Description", Culture); }
        }

        public static string CommonPlaceholder_DateTime_Name
        {
            get { return ResourceManager.GetString("CommonPlaceholder_DateTime_Name", Culture); }
        }

        public static string CommonPlaceholder_JobTicket_Description
        {
            get { return ResourceManager.GetString("CommonPlaceholder_JobTicket_Description", Culture); }
        }

        public static string CommonPlaceholder_JobTicket_Name
        {
            get { return ResourceManager.GetString("CommonPlaceholder_JobTicket_Name", Culture); }
        }

        public static string CommonPlaceholder_JobUser_Description
        {
            get { return ResourceManager.GetString("CommonPlaceholder_JobUser_Description", Culture); }
        }

        public static string CommonPlaceholder_JobUser_Name
        {
            get { return ResourceManager.GetString("CommonPlaceholder_JobUser_Name", Culture); }
        }

        public static string CommonPlaceholder_PrinterIp_Description
        {
            get { return ResourceManager.GetString("CommonPlaceholder_PrinterIp_Description", Culture); }
        }

        public static string CommonPlaceholder_PrinterIp_Name
        {
            get { return ResourceManager.GetString("CommonPlaceholder_PrinterIp_Name", Culture); }
        }

        public static string CommonPlaceholder_PrinterName_Description
        {
            get { return ResourceManager.GetString("CommonPlaceholder_PrinterName_Description", Culture); }
        }

        public static string CommonPlaceholder_PrinterName_Name
        {
            get { return ResourceManager.GetString("CommonPlaceholder_PrinterName_Name", Culture); }
        }

        public static string CommonPlaceholder_PrinterSerialNumber_Description
        {
            get { return ResourceManager.GetString("CommonPlaceholder_PrinterSerialNumber_Description", Culture); }
        }

        public static string CommonPlaceholder_PrinterSerialNumber_Name
        {
            get { return ResourceManager.GetString("CommonPlaceholder_PrinterSerialNumber_Name", Culture); }
        }

        public static string CommonPlaceholder_TotalRun_Description
        {
            get { return ResourceManager.GetString("CommonPlaceholder_TotalRun_Description", Culture); }
        }

        public static string CommonPlaceholder_TotalRun_Name
        {
            get { return ResourceManager.GetString("CommonPlaceholder_TotalRun_Name", Culture); }
        }

        public static string GraphicsCoresRemaining
        {
            get { return ResourceManager.GetString("GraphicsCoresRemaining", Culture); }
        }

        public static string LegacyPlaceholder_Debug_Name
        {
            get { return ResourceManager.GetString("LegacyPlaceholder_Debug_Name", Culture); }
        }

        public static string LegacyPlaceholder_JobDescription_Name
        {
            get { return ResourceManager.GetString("LegacyPlaceholder_JobDescription_Name", Culture); }
        }

        public static string LegacyPlaceholder_JobNumber_Name
        {
            get { return ResourceManager.GetString("LegacyPlaceholder_JobNumber_Name", Culture); }
        }

        public static string LegacyPlaceholder_UserName_Name
        {
            get { return ResourceManager.GetString("LegacyPlaceholder_UserName_Name", Culture); }
        }

        public static string NoHostprinter
        {
            get { return ResourceManager.GetString("NoHostprinter", Culture); }
        }

        public static string NotificationPlaceholder_DealerName_Description
        {
            get { return ResourceManager.GetString("NotificationPlaceholder_DealerName_Description", Culture); }
        }

        public static string NotificationPlaceholder_DealerName_Name
        {
            get { return ResourceManager.GetString("NotificationPlaceholder_DealerName_Name", Culture); }
        }

        public static string NotificationPlaceholder_DealerPhone_Description
        {
            get { return ResourceManager.GetString("NotificationPlaceholder_DealerPhone_Description", Culture); }
        }

        public static string NotificationPlaceholder_DealerPhone_Name
        {
            get { return ResourceManager.GetString("NotificationPlaceholder_DealerPhone_Name", Culture); }
        }

        public static string NotificationPlaceholder_EventMessage_Description
        {
            get { return ResourceManager.GetString("NotificationPlaceholder_EventMessage_Description", Culture); }
        }

        public static string NotificationPlaceholder_EventMessage_Name
        {
            get { return ResourceManager.GetString("NotificationPlaceholder_EventMessage_Name", Culture); }
        }

        public static string NotificationPlaceholder_ScanCount_Description
        {
            get { return ResourceManager.GetString("NotificationPlaceholder_ScanCount_Description", Culture); }
        }

        public static string NotificationPlaceholder_ScanCount_Name
        {
            get { return ResourceManager.GetString("NotificationPlaceholder_ScanCount_Name", Culture); }
        }

        public static string NotificationPlaceholder_ScanLength_Description
        {
            get { return ResourceManager.GetString("NotificationPlaceholder_ScanLength_Description", Culture); }
        }

        public static string NotificationPlaceholder_ScanLength_Name
        {
            get { return ResourceManager.GetString("NotificationPlaceholder_ScanLength_Name", Culture); }
        }

        public static string NotificationPlaceholder_TierInfo_Description
        {
            get { return ResourceManager.GetString("NotificationPlaceholder_TierInfo_Description", Culture); }
        }

        public static string NotificationPlaceholder_TierInfo_Name
        {
            get { return ResourceManager.GetString("NotificationPlaceholder_TierInfo_Name", Culture); }
        }

        public static string NotificationPlaceholder_VolumeCopy_Description
        {
            get { return ResourceManager.GetString("NotificationPlaceholder_VolumeCopy_Description", Culture); }
        }

        public static string NotificationPlaceholder_VolumeCopy_Name
        {
            get { return ResourceManager.GetString("NotificationPlaceholder_VolumeCopy_Name", Culture); }
        }

        public static string NotificationPlaceholder_VolumeNetworkPrinting_Description
        {
            get { return ResourceManager.GetString("NotificationPlaceholder_VolumeNetworkPrinting_Description", Culture); }
        }

        public static string NotificationPlaceholder_VolumeNetworkPrinting_Name
        {
            get { return ResourceManager.GetString("NotificationPlaceholder_VolumeNetworkPrinting_Name", Culture); }
        }

        public static string NotificationPlaceholder_VolumeScanToFile_Description
        {
            get { return ResourceManager.GetString("NotificationPlaceholder_VolumeScanToFile_Description", Culture); }
        }

        public static string NotificationPlaceholder_VolumeScanToFile_Name
        {
            get { return ResourceManager.GetString("NotificationPlaceholder_VolumeScanToFile_Name", Culture); }
        }

        public static string OperationFailedException_NoOperationContextAvailable_Message
        {
            get { return ResourceManager.GetString("OperationFailedException_NoOperationContextAvailable_Message", Culture); }
        }

        public static string PrinterInfoXmlNotValid
        {
            get { return ResourceManager.GetString("PrinterInfoXmlNotValid", Culture); }
        }

        public static string SingletonAlreadyInitialized
        {
            get { return ResourceManager.GetString("SingletonAlreadyInitialized", Culture); }
        }

        public static string SingletonNotInitialized
        {
            get { return ResourceManager.GetString("SingletonNotInitialized", Culture); }
        }

        public static string StampPlaceholder_FileName_Description
        {
            get { return ResourceManager.GetString("StampPlaceholder_FileName_Description", Culture); }
        }

        public static string StampPlaceholder_FileName_Name
        {
            get { return ResourceManager.GetString("StampPlaceholder_FileName_Name", Culture); }
        }

        public static string StampPlaceholder_PageNumber_Description
        {
            get { return ResourceManager.GetString("StampPlaceholder_PageNumber_Description", Culture); }
        }

        public static string StampPlaceholder_PageNumber_Name
        {
            get { return ResourceManager.GetString("StampPlaceholder_PageNumber_Name", Culture); }
        }

        public static string StampPlaceholder_SourcePageNumber_Description
        {
            get { return ResourceManager.GetString("StampPlaceholder_SourcePageNumber_Description", Culture); }
        }

        public static string StampPlaceholder_SourcePageNumber_Name
        {
            get { return ResourceManager.GetString("StampPlaceholder_SourcePageNumber_Name", Culture); }
        }

        public static string ThreadEndedWithException
        {
            get { return ResourceManager.GetString("ThreadEndedWithException", Culture); }
        }

        public static string Units_Decimeter_UnitSymbol
        {
            get { return ResourceManager.GetString("Units_Decimeter_UnitSymbol", Culture); }
        }

        public static string Units_Feet_UnitSymbol
        {
            get { return ResourceManager.GetString("Units_Feet_UnitSymbol", Culture); }
        }

        public static string Units_Meter_UnitSymbol
        {
            get { return ResourceManager.GetString("Units_Meter_UnitSymbol", Culture); }
        }

        public static string Units_NumberOf_UnitSymbol
        {
            get { return ResourceManager.GetString("Units_NumberOf_UnitSymbol", Culture); }
        }

        public static string Units_SquareDecimeter_UnitSymbol
        {
            get { return ResourceManager.GetString("Units_SquareDecimeter_UnitSymbol", Culture); }
        }

        public static string Units_SquareFeet_UnitSymbol
        {
            get { return ResourceManager.GetString("Units_SquareFeet_UnitSymbol", Culture); }
        }

        public static string Units_SquareMeter_UnitSymbol
        {
            get { return ResourceManager.GetString("Units_SquareMeter_UnitSymbol", Culture); }
        }
    }
}

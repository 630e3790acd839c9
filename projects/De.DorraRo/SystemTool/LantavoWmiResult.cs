namespace De.DorraRo.SystemTool
{
    /// <summary>
    /// The outcome of a change of the network or system configuration (the return codes of the WMI methods).
    /// </summary>
    public enum LantavoWmiResult
    {
        Success = 0,
        SuccessRebootRequired = 1,
        Failed = 2,
        SpecifiedIpOrSubnetMaskIsNotValid = 70,
        UnknownFailure = 91,
        NotSupported = 95,
    }
}

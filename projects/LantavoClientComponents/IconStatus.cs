 
/*
 * Icon status codes; Unknown is zero, so it is the enum's default.
 */
namespace De.Lantavo.Client.Common
{
    public enum IconStatus
    {
        Unknown = 0,
        Ready = 1,
        Offline = 2,
        WarmingUp = 3,
        SleepMode = 4,
    }
}

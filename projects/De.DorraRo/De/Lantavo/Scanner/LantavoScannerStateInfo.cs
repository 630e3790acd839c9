namespace De.Lantavo.Scanner
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The state of the active scanner as the client shows it.
    /// </summary>
    [DataContract]
    public class LantavoScannerStateInfo
    {
    }
}

namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// How a printer is reached.
    /// </summary>
    [DataContract]
    [KnownType(typeof(LantavoConnectionLpt))]
    [KnownType(typeof(LantavoConnectionIp))]
    [KnownType(typeof(LantavoConnectionWindowsPrinter))]
    [KnownType(typeof(LantavoConnectionLpr))]
    [KnownType(typeof(LantavoConnectionDorrelor))]
    [KnownType(typeof(LantavoConnectionFolder))]
    [KnownType(typeof(LantavoConnectionOpenApi))]
    [XmlInclude(typeof(LantavoConnectionFolder))]
    public abstract class LantavoConnectionBase
    {
    }
}

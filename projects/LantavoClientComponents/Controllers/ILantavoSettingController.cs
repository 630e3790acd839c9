namespace De.Lantavo.Client.Common.Controllers
{
    using De.DorraRo;
    using De.DorraRo.Model;

    /// <summary>
    /// Keeps the system setting and the licence data of the server.
    /// </summary>
    public interface ILantavoSettingController : ILantavoController
    {
        /// <summary>
        /// Gets the system setting of the server.
        /// </summary>
        LantavoSystemSetting Setting { get; }

        /// <summary>
        /// Gets the licence data of the server; the instance stays, its values follow the server.
        /// </summary>
        LantavoKeyCodeData KeyCodeData { get; }
    }
}

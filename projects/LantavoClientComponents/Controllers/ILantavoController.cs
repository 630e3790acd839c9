namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// A controller that works through the communication context with the server.
    /// </summary>
    public interface ILantavoController : ILantavoControllerBase
    {
    }
}

namespace De.Lantavo.Client.Common.Controllers
{
    using De.DorraRo.Model;

    /// <summary>
    /// Keeps the file format output presets of the server.
    /// </summary>
    public interface ILantavoFileFormatOutputPresetController : ILantavoListEntryController<LantavoFileFormatOutputPreset>
    {
    }
}

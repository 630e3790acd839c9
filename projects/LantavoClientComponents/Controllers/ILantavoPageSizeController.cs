namespace De.Lantavo.Client.Common.Controllers
{
    using De.DorraRo.Model;

    /// <summary>
    /// Keeps the page sizes, their groups and main groups.
    /// </summary>
    public interface ILantavoPageSizeController : ILantavoPageSizeProvider
    {
        ILantavoListEntryController<LantavoPageSizeHelper> PageSizeHelperController { get; }

        ILantavoListEntryController<LantavoPageSizeGroupHelper> PageSizeGroupHelperController { get; }

        ILantavoListEntryController<LantavoPageSizeMainGroup> PageSizeMainGroupController { get; }
    }
}

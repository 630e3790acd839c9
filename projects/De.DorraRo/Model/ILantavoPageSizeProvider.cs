namespace De.DorraRo.Model
{
    /// <summary>
    /// Gives the page sizes, page size groups and main groups.
    /// </summary>
    public interface ILantavoPageSizeProvider
    {
        ILantavoListEntryProvider<LantavoPageSizeHelper> PageSizeHelperProvider { get; }

        ILantavoListEntryProvider<LantavoPageSizeGroupHelper> PageSizeGroupHelperProvider { get; }

        ILantavoListEntryProvider<LantavoPageSizeMainGroup> PageSizeMainGroupProvider { get; }
    }
}

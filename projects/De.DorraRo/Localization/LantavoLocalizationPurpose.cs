namespace De.DorraRo.Localization
{
    /// <summary>
    /// Where a localized text is shown; part of its resource key.
    /// </summary>
    public enum LantavoLocalizationPurpose
    {
        Label,
        HeaderText,
        Filter,
    }
}

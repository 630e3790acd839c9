namespace De.DorraRo.Localization
{
    /// <summary>
    /// The situation a localized text is shown in; part of its resource key unless Default.
    /// </summary>
    public enum LantavoLocalizationContext
    {
        Default,
        SavingWarning,
    }
}

namespace De.DorraRo.Localization
{
    /// <summary>
    /// The buttons whose texts are localized by <see cref="LantavoLocalizationExtensions.GetLocalizedStringForButton"/>.
    /// </summary>
    public enum LantavoLocalizationButton
    {
        ButtonCopy,
        IpScan,
    }
}

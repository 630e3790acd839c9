namespace De.DorraRo.Model
{
    /// <summary>
    /// An object whose display name can come from a localized resource.
    /// </summary>
    public interface ILantavoLocalizedDisplayName
    {
        /// <summary>
        /// The resource key of the localized display name.
        /// </summary>
        string LocalizationKey { get; set; }

        string DisplayName { get; set; }
    }
}

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    /// <summary>
    /// How the items of a list are selected.
    /// </summary>
    public enum LantavoSelectionMode
    {
        /// <summary>No item.</summary>
        None,

        /// <summary>Every item.</summary>
        All,

        /// <summary>The items not selected.</summary>
        Invert,

        /// <summary>The items the user picked.</summary>
        Custom,
    }
}

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    /// <summary>
    /// Which record of a list becomes the selected one after an edit.
    /// </summary>
    public enum LantavoNext
    {
        Nothing,
        SelectNext,
        SelectPredecessor
    }
}

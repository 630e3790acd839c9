namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    /// <summary>
    /// Message: the main window is loaded and listens to its messages.
    /// </summary>
    public class LantavoMainWindowLoadedMessageObject
    {
    }
}

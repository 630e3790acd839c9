using System.Windows.Controls;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// The "preferences setting" part of the application menu's system settings.
    /// </summary>
    public class LantavoPreferencesSettingControl : UserControl
    {
    }
}

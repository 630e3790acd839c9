using System.Windows.Controls;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// The "preferences scanner administration" part of the application menu's system settings.
    /// </summary>
    public class LantavoPreferencesScannerAdministrationControl : UserControl
    {
    }
}

using System.Windows.Controls;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// The "template setting" part of the application menu's system settings.
    /// </summary>
    public class LantavoTemplateSettingControl : UserControl
    {
    }
}

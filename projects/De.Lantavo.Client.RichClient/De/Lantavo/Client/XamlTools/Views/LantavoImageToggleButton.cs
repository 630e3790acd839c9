using System.Windows.Controls.Primitives;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Toggle button showing an image.
    /// </summary>
    public class LantavoImageToggleButton : ToggleButton
    {
    }
}

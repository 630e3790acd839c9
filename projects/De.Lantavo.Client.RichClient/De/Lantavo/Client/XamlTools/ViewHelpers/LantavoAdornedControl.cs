using System.Windows.Controls;

namespace De.Lantavo.Client.XamlTools.ViewHelpers
{
    /// <summary>
    /// Content control whose content carries an adorner (e.g. the selected area).
    /// </summary>
    public class LantavoAdornedControl : ContentControl
    {
    }
}

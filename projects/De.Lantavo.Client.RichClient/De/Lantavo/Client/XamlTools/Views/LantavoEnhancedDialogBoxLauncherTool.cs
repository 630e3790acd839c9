using Infragistics.Windows.Ribbon;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Button in a ribbon group's caption that opens the group's dialog.
    /// </summary>
    public class LantavoEnhancedDialogBoxLauncherTool : ButtonTool
    {
    }
}

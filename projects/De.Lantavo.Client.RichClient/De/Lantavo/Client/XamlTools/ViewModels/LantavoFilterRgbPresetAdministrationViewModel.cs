namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Editor of the RGB filter chain of a print or scan quality setting.
    /// </summary>
    public class LantavoFilterRgbPresetAdministrationViewModel : LantavoFilterPresetAdministrationViewModelBase
    {
    }
}

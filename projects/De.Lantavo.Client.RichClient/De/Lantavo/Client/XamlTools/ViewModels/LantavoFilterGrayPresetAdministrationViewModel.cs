namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Editor of the gray filter chain of a print or scan quality setting.
    /// </summary>
    public class LantavoFilterGrayPresetAdministrationViewModel : LantavoFilterPresetAdministrationViewModelBase
    {
    }
}

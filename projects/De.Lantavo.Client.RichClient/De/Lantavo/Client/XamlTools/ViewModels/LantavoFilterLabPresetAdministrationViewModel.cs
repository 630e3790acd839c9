namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Editor of the Lab filter chain of a print or scan quality setting.
    /// </summary>
    public class LantavoFilterLabPresetAdministrationViewModel : LantavoFilterPresetAdministrationViewModelBase
    {
    }
}

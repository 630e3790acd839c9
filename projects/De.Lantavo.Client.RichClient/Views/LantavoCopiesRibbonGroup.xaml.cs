/*
 * Code-behind for a ribbon group whose layout is defined in its XAML markup.
 */
namespace De.Lantavo.Client.RichClient.Views
{
  public partial class LantavoCopiesRibbonGroup
  {
    public LantavoCopiesRibbonGroup()
    {
      InitializeComponent();
    }
  }
}

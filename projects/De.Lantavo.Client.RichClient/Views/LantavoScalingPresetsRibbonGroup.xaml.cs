/*
 * Code-behind for a ribbon group built from XAML, adding one gallery selection handler.
 */
using Infragistics.Windows.Ribbon.Events;

namespace De.Lantavo.Client.RichClient.Views
{
  public partial class LantavoScalingPresetsRibbonGroup
  {
    public LantavoScalingPresetsRibbonGroup()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Passes the event's gallery tool to a shared helper that brings the selected item into view.
    /// </summary>
    private void GalleryTool_ItemSelected(object sender, GalleryItemEventArgs e)
    {
      XamlTools.Views.LantavoGalleryToolItems.BringSelectedItemIntoView(e.GalleryTool);
    }
  }
}

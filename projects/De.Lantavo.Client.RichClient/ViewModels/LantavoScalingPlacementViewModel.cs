/*
 * Adds no behaviour of its own: Ninject injects the page-size, scale-factors and shared providers
 * into the constructor, and they are passed to the base class unchanged.
 */
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.DorraRo;
using De.DorraRo.Model;
using Ninject;


namespace De.Lantavo.Client.RichClient.ViewModels
{
	[LantavoFeaturePart(
		"Activated")]
	public class LantavoScalingPlacementViewModel : LantavoScalingPlacementViewModelBase
	{
		[Inject]
		public LantavoScalingPlacementViewModel(
			ILantavoPageSizeProvider pageSizeProvider,
			ILantavoScaleFactorsProvider scaleFactorsProvider,
			ILantavoProviders providers)
			: base(
				pageSizeProvider,
				scaleFactorsProvider,
				providers)
		{
		}
	}
}

/*
 * Decides whether the print job creator is active and keeps track of the job area picked from the
 * selection. It is active only while the print tab is visible and the scan, copy and rename tabs
 * are not. This is worked out once in the constructor and again whenever the locator's shared UI
 * view model reports a change to one of those four visibility properties. When IsActive turns
 * true, the selection handling runs again, which can refresh the remembered job area. Cleanup
 * removes both handlers added in the constructor, because the static UI view model's event
 * otherwise keeps this instance reachable.
 */
using System;
using System.Linq;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.Common.Views;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.DorraRo;
using De.DorraRo.Model;
using Ninject;
using De.Lantavo.Client.Common;


namespace De.Lantavo.Client.RichClient.ViewModels
{
	[LantavoFeaturePart(
		"MonoPrint",
		"ColorPrint")]
	public class LantavoClientJobCreatorViewModel : LantavoClientJobCreatorViewModelBase
	{
		/// <summary>
		/// Kept across selection changes as long as it stays inside a multi-item selection;
		/// otherwise it is determined again from the new selection.
		/// </summary>
		private LantavoJobArea _lastSelectedJobArea;


		[Inject]
		public LantavoClientJobCreatorViewModel(
			ILantavoConnectionController connectionController,
			ILantavoUserAccountingController userAccountingController,
			ILantavoJobItemsController jobItemsController,
			ILantavoTargetController targetController,
			ILantavoFilePickerWindowProvider filePickerWindowProvider,
			ILantavoSettingController settingController,
			ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController,
			ILantavoFeatureManager featureManager,
			ILantavoProviders providers)
			: base(
				connectionController,
				userAccountingController,
				jobItemsController,
				targetController,
				filePickerWindowProvider,
				settingController,
				clientSettingController,
				featureManager,
				providers)
		{
			ShowEnhancedPreviewSpecifier = "Print";
			LantavoViewModelLocator.ImageProUiViewModelStatic.PropertyChanged += ImageProUiViewModelStatic_PropertyChanged;
			PropertyChanged += This_PropertyChanged;

			// Needed because the tabs may already be visible before any change event arrives.
			UpdateIsActive();
		}


		protected override void UpdateIsActive()
		{
			// Example: print and scan tabs both visible gives false, as does no visible print tab.
			IsActive =
				LantavoViewModelLocator.ImageProUiViewModelStatic.IsPrintTabVisible
				&&
				!LantavoViewModelLocator.ImageProUiViewModelStatic.IsScanTabVisible
				&&
				!LantavoViewModelLocator.ImageProUiViewModelStatic.IsCopyTabVisible
				&&
				!LantavoViewModelLocator.ImageProUiViewModelStatic.IsRenameTabVisible;
		}


		protected override void DoWorkAfterSelectedItemsChanged()
		{
			base.DoWorkAfterSelectedItemsChanged();
			// Short-circuiting means Contains is never reached for a null selection. With one or
			// zero items the area is always determined again; with three items that include the
			// remembered area, it is kept.
			if (SelectedItems == null ||
				SelectedItems.Count <= 1 ||
				!SelectedItems.Contains(_lastSelectedJobArea))
			{
				_lastSelectedJobArea = DetermineSelectedJobArea(
					allowJobArea: true,
					allowJobFile: true,
					allowJobPage: true);
			}
		}


		#region ImageProUiViewModelStatic and own event handlers


		private void ImageProUiViewModelStatic_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			try
			{
				switch (e.PropertyName)
				{
					case "IsPrintTabVisible":
					case "IsScanTabVisible":
					case "IsCopyTabVisible":
					case "IsRenameTabVisible":
						UpdateIsActive();
						break;
				}
			}
			catch (Exception exception)
			{
				// Exceptions are traced here rather than passed back to whoever raised the event.
				LantavoTracer.TraceException(exception);
			}
		}
		private void This_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			try
			{
				switch (e.PropertyName)
				{
					case "IsActive":
						if (IsActive)
						{
							// Reruns the selection handling so the remembered job area matches the
							// current selection at the moment of activation.
							DoWorkAfterSelectedItemsChanged();
						}
						break;
				}
			}
			catch (Exception exception)
			{
				LantavoTracer.TraceException(exception);
			}
		}


		#endregion


		public override void Cleanup()
		{
			LantavoViewModelLocator.ImageProUiViewModelStatic.PropertyChanged -= ImageProUiViewModelStatic_PropertyChanged;
			PropertyChanged -= This_PropertyChanged;

			base.Cleanup();
		}
	}
}

/*
 * Keeps a "use stamp for scan" toggle in step with the StampId of a page's scan setting. When
 * exactly one page is selected and its job type includes Mono or Color, that page's scan setting
 * becomes the tracked ScanSetting; a selection of any other size clears it. Each new ScanSetting
 * refreshes the allow flag and reads the toggle from its Stamp. Writing the toggle stores the
 * selected preset's Id, or -1, back into StampId. _isReadingScanSettingStamp stops that read from
 * being written straight back.
 */
using System;
using System.Linq;
using System.Collections.Specialized;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewHelpers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.DorraRo;
using De.DorraRo.Model;
using GalaSoft.MvvmLight.Command;
using Ninject;


namespace De.Lantavo.Client.RichClient.ViewModels
{
	[LantavoFeaturePart(
		"Activated")]
	public class LantavoStampsViewModel : LantavoStampsViewModelBase
	{
		#region commands


		private RelayCommand _toggleUseStampForScanCommand;
		/// <summary>
		/// Created lazily on first access. Its can-execute follows AllowUseStampForScan, and
		/// Own_PropertyChanged re-queries it when that flag changes.
		/// </summary>
		public RelayCommand ToggleUseStampForScanCommand => _toggleUseStampForScanCommand ?? (_toggleUseStampForScanCommand = new RelayCommand(
			() =>
			{
				UseStampForScan = !UseStampForScan;
			},
			() => AllowUseStampForScan,
			false));


		#endregion


		protected const string ScanSettingPropertyName = "ScanSetting";
		private LantavoScanSetting _scanSetting;
		protected LantavoScanSetting ScanSetting
		{
			get
			{
				return _scanSetting;
			}

			set
			{
				if (_scanSetting == value)
				{
					return;
				}

				// Moves the subscription so only the currently tracked setting's ScanStatus and
				// StampId changes reach this view model.
				if (_scanSetting != null)
				{
					_scanSetting.PropertyChanged -= ScanSetting_PropertyChanged;
				}

				_scanSetting = value;

				if (_scanSetting != null)
				{
					_scanSetting.PropertyChanged += ScanSetting_PropertyChanged;
				}

				// Raising this makes Own_PropertyChanged refresh both the allow flag and the
				// toggle for the new setting.
				RaisePropertyChanged(ScanSettingPropertyName);
			}
		}


		public const string UseStampForScanPropertyName = "UseStampForScan";
		private bool _useStampForScan;
		/// <summary>
		/// True only while GetScanSettingStamp is assigning UseStampForScan.
		/// </summary>
		private bool _isReadingScanSettingStamp;
		public bool UseStampForScan
		{
			get
			{
				return _useStampForScan;
			}

			set
			{
				if (_useStampForScan == value)
				{
					return;
				}

				_useStampForScan = value;
				RaisePropertyChanged(UseStampForScanPropertyName);
			}
		}


		public const string AllowUseStampForScanPropertyName = "AllowUseStampForScan";
		private bool _allowUseStampForScan;
		public bool AllowUseStampForScan
		{
			get
			{
				return _allowUseStampForScan;
			}

			set
			{
				if (_allowUseStampForScan == value)
				{
					return;
				}

				_allowUseStampForScan = value;
				RaisePropertyChanged(AllowUseStampForScanPropertyName);
			}
		}


		[Inject]
		public LantavoStampsViewModel(
			ILantavoProviders providers)
			: base(
				providers)
		{
			PropertyChanged += Own_PropertyChanged;
			SelectedItemsHolder.SelectedItemsChanged += SelectedItemsHolder_SelectedItemsChanged;
			StampPresetsWrapper.PropertyChanged += StampPresetsWrapper_PropertyChanged;
		}


		private void SelectedItemsHolder_SelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			try
			{
				// Example: with two pages selected, ScanSetting becomes null, so
				// AllowUseStampForScan ends up false.
				if (SelectedItemsHolder.ChildrenCount == 1)
				{
					var jobPage = SelectedItemsHolder.Children.FirstOrDefault() as LantavoJobPage;
					var jobItem = jobPage?.JobFile?.JobItem;
					if ((jobItem != null) &&
						jobItem.JobType.HasAny(
							(LantavoJobTypes.Mono |
							LantavoJobTypes.Color)))
					{
						ScanSetting = jobPage?.JobFile?.ScanSetting;
					}
				}
				else
				{
					ScanSetting = null;
				}
			}
			catch (Exception exception)
			{
				LantavoTracer.TraceException(exception);
			}
		}


		#region private methods


		private void Own_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			try
			{
				switch (e.PropertyName)
				{
					case AllowUseStampForScanPropertyName:
						ToggleUseStampForScanCommand.RaiseCanExecuteChanged();
						break;
					case UseStampForScanPropertyName:
						// Writing the toggle pushes it into the scan setting; when GetScanSettingStamp
						// writes the toggle back, nothing is pushed so the stored stamp is kept.
						if (!_isReadingScanSettingStamp)
						{
							SetScanSettingStamp();
						}
						break;
					case ScanSettingPropertyName:
						// The allow flag is updated first, then the toggle is read from the new
						// setting's stamp.
						UpdateAllowUseStampForScan();
						GetScanSettingStamp();
						break;
				}
			}
			catch (Exception exception)
			{
				LantavoTracer.TraceException(exception);
			}
		}
		private void ScanSetting_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			try
			{
				switch (e.PropertyName)
				{
					case "ScanStatus":
						UpdateAllowUseStampForScan();
						break;
					case "StampId":
						GetScanSettingStamp();
						break;
				}
			}
			catch (Exception exception)
			{
				LantavoTracer.TraceException(exception);
			}
		}
		private void StampPresetsWrapper_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			try
			{
				switch (e.PropertyName)
				{
					case "SelectedItem":
						// Only the allow flag changes here; StampId keeps its value until the
						// toggle is written again.
						UpdateAllowUseStampForScan();
						break;
				}
			}
			catch (Exception exception)
			{
				LantavoTracer.TraceException(exception);
			}
		}


		private void SetScanSettingStamp()
		{
			if (ScanSetting != null)
			{
				if (UseStampForScan)
				{
					// -1 means no stamp. It is used when the selected preset has no value or is
					// the DeleteListEntry item; otherwise the preset's Id is stored.
					ScanSetting.StampId = (StampPresetsWrapper.SelectedItem.Value != null) && (StampPresetsWrapper.SelectedItem.Value.IconKey != LantavoStampPresetIconKey.DeleteListEntry) ?
						StampPresetsWrapper.SelectedItem.Value.Id :
						-1;
				}
				else
				{
					ScanSetting.StampId = -1;
				}
			}
		}
		private void GetScanSettingStamp()
		{
			_isReadingScanSettingStamp = true;
			try
			{
				// True only when the setting has a Stamp that is not the DeleteListEntry item, so
				// a null ScanSetting clears the toggle.
				UseStampForScan = (ScanSetting?.Stamp != null) && (ScanSetting.Stamp.IconKey != LantavoStampPresetIconKey.DeleteListEntry);
			}
			finally
			{
				_isReadingScanSettingStamp = false;
			}
		}
		private void UpdateAllowUseStampForScan()
		{
			// Requires all of these: a tracked setting that is not currently on the scanner, and a
			// selected preset whose value exists and is not the DeleteListEntry item.
			AllowUseStampForScan =
				(ScanSetting != null) &&
				(ScanSetting.ScanStatus != LantavoProcessingStatuses.OnScanner) &&
				(StampPresetsWrapper.SelectedItem != null) &&
				(StampPresetsWrapper.SelectedItem.Value != null) &&
				(StampPresetsWrapper.SelectedItem.Value.IconKey != LantavoStampPresetIconKey.DeleteListEntry);
		}


		#endregion


		public override void Cleanup()
		{
			// Detaches from the base class's holders and wrappers so they no longer call into this
			// instance after cleanup.
			PropertyChanged -= Own_PropertyChanged;
			SelectedItemsHolder.SelectedItemsChanged -= SelectedItemsHolder_SelectedItemsChanged;
			StampPresetsWrapper.PropertyChanged -= StampPresetsWrapper_PropertyChanged;

			base.Cleanup();
		}
	}
}

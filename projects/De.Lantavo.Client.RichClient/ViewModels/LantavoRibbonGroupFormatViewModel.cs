using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewHelpers;
using De.DorraRo;
using De.DorraRo.Model;
using Ninject;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using De.Lantavo.Client.XamlTools.ViewModels;

namespace De.Lantavo.Client.RichClient.ViewModels
  {
  /// <summary>
  /// Page Size Format ribbon tab
  /// </summary>
  public class LantavoRibbonGroupFormatViewModel : LantavoJobAwareViewModelBase
    {
    #region Properties

    private readonly ObservableCollection<LantavoMediaSizeGroup> _selectablePageSizeFormats =
    new ObservableCollection<LantavoMediaSizeGroup>
      {
        LantavoMediaSizeGroup.Auto,
        LantavoMediaSizeGroup.A,
        LantavoMediaSizeGroup.B,
        LantavoMediaSizeGroup.C,
        LantavoMediaSizeGroup.D,
        LantavoMediaSizeGroup.ARCH,
        LantavoMediaSizeGroup.ANSI,
        LantavoMediaSizeGroup.JISB
      };
    
    /// <summary>
    /// Synchronizes <see cref="LantavoCheckablePreset{LantavoMediaSizeGroup}"/> with <see cref="LantavoMediaSizeGroup"/>.
    /// </summary>
    public LantavoSynchronizedCollectionHolder<LantavoMediaSizeGroup, LantavoCheckablePreset<LantavoMediaSizeGroup>> SelectablePageSizeFormatsWrapper { get; }

    public const string SelectedPageSizeFormatPropertyName = "SelectedPageSizeFormat";

    private LantavoMediaSizeGroup _selectedPageSizeFormat;
    
    /// <summary>
    /// Item that is selected from <see cref="SelectablePageSizeFormatsWrapper"/> list.
    /// </summary>
    public LantavoMediaSizeGroup SelectedPageSizeFormat
      {
      get

      {
        return _selectedPageSizeFormat;
      }

      set

      {
        if (_selectedPageSizeFormat == value)
          {
          return;
          }

        _selectedPageSizeFormat = value;
        RaisePropertyChanged(SelectedPageSizeFormatPropertyName);
        }
      }
    private bool _isAdjustingIsChecked;
    private readonly object _lockAdjustingIsChecked = new object();

    #endregion Properties

    #region Construction and initialization

    /// <summary>
    /// Initializes a new instance of the <see cref="LantavoRibbonGroupFormatViewModel"/> class.
    /// </summary>
    /// <param name="jobItemsController"></param>
    [Inject]
    public LantavoRibbonGroupFormatViewModel(ILantavoJobItemsController jobItemsController) : base(jobItemsController)
      {
      SelectablePageSizeFormatsWrapper = new LantavoSynchronizedCollectionHolder<LantavoMediaSizeGroup, LantavoCheckablePreset<LantavoMediaSizeGroup>>(ConvertFromMediaSizeGroup, ConvertToMediaSizeGroup, CleanMediaSizeGroup);
      SelectablePageSizeFormatsWrapper.SourceItems = _selectablePageSizeFormats;
      SelectablePageSizeFormatsWrapper.PropertyChanged += SelectablePageSizeFormatsWrapper_PropertyChanged;
      PropertyChanged += This_PropertyChanged;
      }

    #endregion

    #region Overrides

    protected override void HandleJobItemChanged()
    {
      base.HandleJobItemChanged();
      if (CurrentJobItem != null)
      {
        SelectedPageSizeFormat = CurrentJobItem.MediaSizeGroup;
      }
    }

    protected override void UnregisterJobItem(LantavoJobItem jobItem)
    {
      if (jobItem != null)
      {
        jobItem.PropertyChanged -= CurrentJobItem_PropertyChanged;
      }
      base.UnregisterJobItem(jobItem);
    }

    protected override void RegisterJobItem(LantavoJobItem jobItem)
    {
      if (jobItem != null)
      {
        jobItem.PropertyChanged += CurrentJobItem_PropertyChanged;
      }
      base.RegisterJobItem(jobItem);
    }
    #endregion Overrides
    #region Event handling

    private void CurrentJobItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
      try
        {
        if (e.PropertyName == nameof(LantavoJobItem.MediaSizeGroup))
          {
          SelectedPageSizeFormat = CurrentJobItem.MediaSizeGroup;
          }
        }
      catch (Exception xc)
        {
        LantavoTracer.TraceException(xc);
        }
      }

    private void CheckableMediaSizeGroup_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
      try
        {
        if (e.PropertyName == nameof(LantavoCheckablePreset<LantavoMediaSizeGroup>.IsChecked))
          {
          var checkableMediaSizeGroup = sender as LantavoCheckablePreset<LantavoMediaSizeGroup>;
          if (checkableMediaSizeGroup != null)
            {
            // always use this one if it is checked
            if (checkableMediaSizeGroup.IsChecked)
              {
              SelectedPageSizeFormat = checkableMediaSizeGroup.Value;
              }
            // always ensure only one is checked - but not if this method is called from a changed IsChecked handler
            else
              {
              lock (_lockAdjustingIsChecked)
                {
                if (!_isAdjustingIsChecked)
                  {
                  checkableMediaSizeGroup.IsChecked = true;
                  }
                }
              }
            }
          else
            {
            LantavoTracer.TraceThisCannotHappen("Unexpected sender: {0}.", LantavoNewToolsPortable.GetTypeRepresentation(sender));
            }
          }
        }
      catch (Exception xc)
        {
        LantavoTracer.TraceException(xc);
        }
      }

    private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
      try
        {
        if (e.PropertyName ==SelectedPageSizeFormatPropertyName)
          {
          if (CurrentJobItem != null)
            {
            CurrentJobItem.MediaSizeGroup = SelectedPageSizeFormat;
            }
          AdjustMediaSizeGroupIsChecked();
          }
        }
      catch (Exception xc)
        {
        LantavoTracer.TraceException(xc);
        }
      }

    private void SelectablePageSizeFormatsWrapper_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
      try
        {
        if (e.PropertyName == nameof(LantavoSynchronizedCollectionHolder<string, LantavoCheckablePreset<string>>.SelectedItem))
          {
          if (SelectablePageSizeFormatsWrapper.SelectedItem != null)
            {
            lock (_lockAdjustingIsChecked)
              {
              if (!_isAdjustingIsChecked)
                {
                SelectablePageSizeFormatsWrapper.SelectedItem.IsChecked = true;
                }
              }
            }
          }
        }
      catch (Exception xc)
        {
        LantavoTracer.TraceException(xc);
        }
      }
    #endregion Event handling

    #region Private methods

    private LantavoCheckablePreset<LantavoMediaSizeGroup> ConvertFromMediaSizeGroup(LantavoMediaSizeGroup mediaSizeGroup)
      {
      var csl = new LantavoCheckablePreset<LantavoMediaSizeGroup>(mediaSizeGroup, SelectedPageSizeFormat);
      csl.PropertyChanged += CheckableMediaSizeGroup_PropertyChanged;
      return csl;
      }

    private LantavoMediaSizeGroup ConvertToMediaSizeGroup(LantavoCheckablePreset<LantavoMediaSizeGroup> checkableMediaSizeGroup)
      {
      return checkableMediaSizeGroup.Value;
      }

    private void CleanMediaSizeGroup(LantavoMediaSizeGroup MediaSizeGroup, LantavoCheckablePreset<LantavoMediaSizeGroup> checkableMediaSizeGroup)
      {
      checkableMediaSizeGroup.PropertyChanged -= CheckableMediaSizeGroup_PropertyChanged;
      }

    private void AdjustMediaSizeGroupIsChecked()
      {
      lock (_lockAdjustingIsChecked)
        {
        _isAdjustingIsChecked = true;
        foreach (var csc in SelectablePageSizeFormatsWrapper.Items)
          {
          csc.AdjustIsChecked(SelectedPageSizeFormat);
          if (csc.IsChecked)
            {
            SelectablePageSizeFormatsWrapper.SelectedItem = csc;
            }
          }
        _isAdjustingIsChecked = false;
        }
      }
    #endregion Private methods
    }
  }

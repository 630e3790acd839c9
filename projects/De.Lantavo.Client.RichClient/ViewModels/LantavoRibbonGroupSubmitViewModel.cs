/*
 * Submit ribbon group view model that adds a modal validation window to the base submit flow.
 * JobValidation decides whether submission may go on, and opens LantavoJobValidationWindow only
 * when the selected job has errors or warnings. Each job info passed to RegisterJobInfo is watched
 * for IsSubmittable changes. That event and the RequiresValidation change path both call
 * ShowValidationWindowIfNeeded, which clears the flag before it shows the window. RegisterJobInfo
 * and UnregisterJobInfo must be called in pairs for the same job info.
 */
namespace De.Lantavo.Client.RichClient.ViewModels {
  using System;
  using System.ComponentModel;
  using System.Diagnostics.CodeAnalysis;

  using De.Lantavo.Client.Common;
  using De.Lantavo.Client.Common.Controllers;
  using De.Lantavo.Client.RichClient.Views;
  using De.Lantavo.Client.XamlTools;
  using De.Lantavo.Client.XamlTools.ViewModels;
  using De.DorraRo;

  using GalaSoft.MvvmLight.Command;

  using Ninject;

  [LantavoFeaturePart("MonoPrint", "ColorPrint")]
  [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Reviewed. Suppression is OK here.")]
  public class LantavoRibbonGroupSubmitViewModel : LantavoRibbonGroupSubmitViewModelBase {
    [Inject]
    public LantavoRibbonGroupSubmitViewModel(
      ILantavoConnectionController connectionController,
      ILantavoJobItemsController jobItemsController,
      ILantavoAuthenticationProvider authenticationProvider,
      ILantavoSettingController settingController,
      ILantavoJobQueuesController jobQueuesController,
      ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController)
      : base(
        connectionController,
        jobItemsController,
        authenticationProvider,
        settingController,
        jobQueuesController,
        clientSettingController) {
    }

    /// <summary>
    /// A clean job returns true without a window; otherwise the window's ShowDialog result is
    /// returned unchanged.
    /// </summary>
    protected override bool? JobValidation() {
      if (!this.SelectedJobContainsErrorsOrWarnings()) {
        return true;
      }

      var jobValidationWindow = new LantavoJobValidationWindow();
      return jobValidationWindow.ShowDialog();
    }

    /// <summary>
    /// Base handling runs first, and then the validation window may open.
    /// </summary>
    protected override void HandleRequiresValidationChanged() {
      base.HandleRequiresValidationChanged();
      this.ShowValidationWindowIfNeeded();
    }

    /// <summary>
    /// The subscription comes after base registration; a null job info still reaches the base but
    /// gets no handler.
    /// </summary>
    protected override void RegisterJobInfo(ILantavoClientJobInfoReadOnly jobInfo) {
      base.RegisterJobInfo(jobInfo);

      if (jobInfo != null) {
        jobInfo.PropertyChanged += this.JobInfo_PropertyChanged;
      }
    }

    /// <summary>
    /// Removes the handler added in RegisterJobInfo; without this the job info would keep calling
    /// into this view model.
    /// </summary>
    protected override void UnregisterJobInfo(ILantavoClientJobInfoReadOnly jobInfo) {
      base.UnregisterJobInfo(jobInfo);

      if (jobInfo != null) {
        jobInfo.PropertyChanged -= this.JobInfo_PropertyChanged;
      }
    }

    /// <summary>
    /// Exceptions are traced and not rethrown, so a failure here does not escape into the job
    /// info's event raising.
    /// </summary>
    private void JobInfo_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      try {
        switch (e.PropertyName) {
          case "IsSubmittable":
            this.ShowValidationWindowIfNeeded();
            break;
        }
      }
      catch (Exception ex) {
        LantavoTracer.TraceException(ex);
      }
    }

    /// <summary>
    /// Three conditions must all hold: the selected job is not OK, it is submittable, and it still
    /// requires validation.
    /// </summary>
    private void ShowValidationWindowIfNeeded() {
      if (!this.SelectedJobIsOk() && this.CurrentJobInfo.IsSubmittable && this.CurrentJobInfo.RequiresValidation) {
        // Clearing the flag before the modal window opens means any re-entry through this method
        // finds it false and shows no second window.
        this.CurrentJobInfo.RequiresValidation = false;
        var jobValidationWindow = new LantavoJobValidationWindow();
        // The dialog's result is ignored here, unlike in JobValidation.
        jobValidationWindow.ShowDialog();
      }
    }
  }
}

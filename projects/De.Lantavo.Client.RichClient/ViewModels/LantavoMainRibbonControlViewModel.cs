namespace De.Lantavo.Client.RichClient.ViewModels {
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;

  using De.Lantavo.Client.Common;
  using De.Lantavo.Client.Common.Controllers;
  using De.Lantavo.Client.XamlTools;
  using De.Lantavo.Client.XamlTools.ViewModels;
  using De.DorraRo;
  using De.DorraRo.Model;

  using Ninject;


  /// <summary>
  /// Ribbon view model that keeps four user preferences in two-way sync with the ImagePro client
  /// setting: changes made here are written to the setting, and changes on the setting are copied
  /// back here.
  /// </summary>
  public sealed class LantavoMainRibbonControlViewModel : LantavoMainRibbonControlViewModelBase {
    private readonly LantavoImageProClientSetting _clientSetting;

    #region Properties

    /// <summary>
    /// The <see cref="UserInterfaceMode" /> property's name.
    /// </summary>
    public const string UserInterfaceModePropertyName = "UserInterfaceMode";

    /// <summary>
    /// The user interface mode.
    /// </summary>
    private LantavoUserInterfaceMode _userInterfaceMode;

    #region IsRenamePossible

    /// <summary>
    /// The <see cref="IsRenamePossible" /> property's name.
    /// </summary>
    public const string IsRenamePossiblePropertyName = "IsRenamePossible";

    /// <summary>
    /// The is rename possible
    /// </summary>
    private bool _isRenamePossible;

    #endregion

    #region SuppressMissingFontsWarning

    /// <summary>
    /// The suppress missing fonts warning
    /// </summary>
    public const string SuppressMissingFontsWarningPropertyName = "SuppressMissingFontsWarning";

    /// <summary>
    /// The suppress missing fonts warning
    /// </summary>
    private bool _suppressMissingFontsWarning;

    #endregion

    #region SuppressUnsupportedFileFormatForHighResolutionPreviewWarning

    /// <summary>
    /// Name of the bound property.
    /// </summary>
    public const string SuppressUnsupportedFileFormatForHighResolutionPreviewWarningPropertyName =
      "SuppressUnsupportedFileFormatForHighResolutionPreviewWarning";

    /// <summary>
    /// Suppress warning about unsupported file formats for high resolution preview.
    /// </summary>
    private bool _suppressUnsupportedFileFormatForHighResolutionPreviewWarning;

    #endregion

    #endregion

    #region Commands

    #endregion

    #region Ctor/Dtor

    /// <summary>
    /// Initializes a new instance of the <see cref="LantavoMainRibbonControlViewModel" /> class.
    /// </summary>
    /// <param name="connectionController">
    /// The connection Controller.
    /// </param>
    /// <param name="clientSettingController">
    /// The client Setting Controller.
    /// </param>
    /// <param name="targetController">
    /// The target Controller.
    /// </param>
    /// <param name="settingController">
    /// The setting Controller.
    /// </param>
    /// <param name="featureManager">
    /// The feature Manager.
    /// </param>
    /// <param name="importExportPresetsProvider">
    /// The import export presets provider.
    /// </param>
    [Inject]
    public LantavoMainRibbonControlViewModel(
      ILantavoConnectionController connectionController, 
      ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController, 
      ILantavoTargetController targetController,
      ILantavoSettingController settingController, 
      ILantavoFeatureManager featureManager, 
      ILantavoImportExportPresetsProvider importExportPresetsProvider)
      : base(
      connectionController,
      clientSettingController,
      targetController,
      settingController,
      featureManager,
      importExportPresetsProvider) {
      // Subscribed before the fields are seeded from the setting; the seeding writes backing
      // fields directly, so it raises no PropertyChanged and nothing is written back to the
      // setting.
      this.PropertyChanged += this.This_PropertyChanged;

      // The controller is typed to the WPF base setting; the cast yields null when the actual
      // setting is not an ImagePro setting, and the null-conditional also covers a null
      // controller.
      this._clientSetting = clientSettingController?.ClientSetting as LantavoImageProClientSetting;
      if (this._clientSetting != null) {
        // Keeps this view model attached to the setting object, so Cleanup must detach it or the
        // setting keeps this instance alive.
        this._clientSetting.PropertyChanged += this.ClientSetting_PropertyChanged;

        this._userInterfaceMode = this._clientSetting.UserInterfaceMode;
        this._isRenamePossible = this._clientSetting.IsRenamePossible;
        this._suppressMissingFontsWarning = this._clientSetting.SuppressMissingFontsWarning;
        this._suppressUnsupportedFileFormatForHighResolutionPreviewWarning =
          this._clientSetting.SuppressUnsupportedFileFormatForHighResolutionPreviewWarning;

        this.StampImagePath = this._clientSetting.StampImagePath;
      }
      else {
        // Construction goes on without a setting; the sync handlers and Cleanup still use
        // _clientSetting, so later property changes raise exceptions that the handlers trace, and
        // Cleanup itself throws.
        LantavoTracer.TraceError("ClientSettingController does not have settings of type LantavoImageProClientSetting");
      }

      // Only these two modes are offered to the view, whatever else the enum holds.
      this.UserInterfaceModes = new List<LantavoUserInterfaceMode> { LantavoUserInterfaceMode.Normal, LantavoUserInterfaceMode.Extended };
      // Lets the preset editor command re-check CanOpenPresetAdministration when the server type
      // changes, for example to or from Offline.
      this.ConnectionController.PropertyChanged += this.ConnectionController_PropertyChanged;
    }

    /// <summary>
    /// Called when [connection controller server type changed].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
    private void ConnectionController_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      try {
        // Only ServerType matters here; every other connection property change is ignored.
        switch (e.PropertyName) {
          case "ServerType":
            this.TriggerPresetEditorCommandExecuteChange();
            break;
        }
      }
      catch (Exception ex) {
        LantavoTracer.TraceException(ex);
      }
    }

    /// <summary>
    /// Called when a property of this instance changed.
    /// </summary>
    private void This_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      // Exceptions are traced and swallowed so a failing setting write cannot break the raiser of
      // PropertyChanged.
      try {
        // Copies a changed value to the setting. No loop results: the setting echoes back through
        // ClientSetting_PropertyChanged, but the setters here skip equal values and stop the round
        // trip.
        switch (e.PropertyName) {
          case UserInterfaceModePropertyName:
            this._clientSetting.UserInterfaceMode = this.UserInterfaceMode;
            break;

          case IsRenamePossiblePropertyName:
            this._clientSetting.IsRenamePossible = this.IsRenamePossible;
            break;

          case SuppressMissingFontsWarningPropertyName:
            this._clientSetting.SuppressMissingFontsWarning = this.SuppressMissingFontsWarning;
            break;

          case SuppressUnsupportedFileFormatForHighResolutionPreviewWarningPropertyName:
            this._clientSetting.SuppressUnsupportedFileFormatForHighResolutionPreviewWarning =
              this.SuppressUnsupportedFileFormatForHighResolutionPreviewWarning;
            break;
        }
      }
      catch (Exception ex) {
        LantavoTracer.TraceException(ex);
      }
    }

    /// <summary>
    /// Called when [client setting property changed].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
    private void ClientSetting_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      try {
        // The case labels are this class's property-name constants, so the setting must raise the
        // same property names for the sync to work.
        switch (e.PropertyName) {
          case UserInterfaceModePropertyName:
            this.UserInterfaceMode = this._clientSetting.UserInterfaceMode;
            break;

          case IsRenamePossiblePropertyName:
            this.IsRenamePossible = this._clientSetting.IsRenamePossible;
            break;

          case SuppressMissingFontsWarningPropertyName:
            this.SuppressMissingFontsWarning = this._clientSetting.SuppressMissingFontsWarning;
            break;

          case SuppressUnsupportedFileFormatForHighResolutionPreviewWarningPropertyName:
            this.SuppressUnsupportedFileFormatForHighResolutionPreviewWarning =
              this._clientSetting.SuppressUnsupportedFileFormatForHighResolutionPreviewWarning;
            break;
        }
      }
      catch (Exception ex) {
        LantavoTracer.TraceException(ex);
      }
    }

    /// <summary>
    /// Determines whether this instance [can open preset administration] the specified list entry type.
    /// </summary>
    /// <param name="listEntryType">Type of the list entry.</param>
    /// <returns><c>true</c> if this instance [can open preset administration] the specified list entry type; otherwise, <c>false</c>.</returns>
    protected override bool CanOpenPresetAdministration(Type listEntryType) {
      // Preset administration is unavailable while the server type is Offline, on top of whatever
      // the base requires.
      return base.CanOpenPresetAdministration(listEntryType) && this.ConnectionController.ServerType != LantavoServerType.Offline;
    }

    /// <summary>
    /// Determines whether this instance [can open notification administration] the specified notification types.
    /// </summary>
    /// <param name="notificationTypes">The notification types.</param>
    /// <returns><c>true</c> if this instance [can open notification administration] the specified notification types; otherwise, <c>false</c>.</returns>
    protected override bool CanOpenNotificationAdministration(LantavoNotificationTypes notificationTypes) {
      // Notification administration is likewise blocked while Offline.
      return base.CanOpenNotificationAdministration(notificationTypes) &&
             this.ConnectionController.ServerType != LantavoServerType.Offline;
    }

    /// <summary>
    /// Gets the user interface modes.
    /// </summary>
    /// <value>The user interface modes.</value>
    public IEnumerable<LantavoUserInterfaceMode> UserInterfaceModes { get; }

    /// <summary>
    /// Gets or sets the user interface mode.
    /// </summary>
    /// <value>The user interface mode.</value>
    public LantavoUserInterfaceMode UserInterfaceMode {
      get {
        return this._userInterfaceMode;
      }
      set {
        // The equality guard stops the echo loop with the client setting; without it each change
        // would bounce between the two objects without end.
        if (this._userInterfaceMode != value) {
          this._userInterfaceMode = value;
          this.RaisePropertyChanged(UserInterfaceModePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is rename possible.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is rename possible; otherwise, <c>false</c>.
    /// </value>
    public bool IsRenamePossible {
      get {
        return this._isRenamePossible;
      }
      set {
        if (this._isRenamePossible != value) {
          this._isRenamePossible = value;
          this.RaisePropertyChanged(IsRenamePossiblePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [suppress missing fonts warning].
    /// </summary>
    /// <value><c>true</c> if [suppress missing fonts warning]; otherwise, <c>false</c>.</value>
    public bool SuppressMissingFontsWarning {
      get {
        return this._suppressMissingFontsWarning;
      }
      set {
        if (this._suppressMissingFontsWarning != value) {
          this._suppressMissingFontsWarning = value;
          this.RaisePropertyChanged(SuppressMissingFontsWarningPropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [suppress unsupported file format for high resolution preview warning].
    /// </summary>
    /// <value><c>true</c> if [suppress unsupported file format for high resolution preview warning]; otherwise, <c>false</c>.</value>
    public bool SuppressUnsupportedFileFormatForHighResolutionPreviewWarning {
      get {
        return this._suppressUnsupportedFileFormatForHighResolutionPreviewWarning;
      }
      set {
        if (value != this._suppressUnsupportedFileFormatForHighResolutionPreviewWarning) {
          this._suppressUnsupportedFileFormatForHighResolutionPreviewWarning = value;
          this.RaisePropertyChanged(SuppressUnsupportedFileFormatForHighResolutionPreviewWarningPropertyName);
        }
      }
    }

    /// <summary>
    /// Cleanup on exit
    /// </summary>
    public override void Cleanup() {
      // Detaches in reverse of attachment; this throws if _clientSetting was null at construction.
      this._clientSetting.PropertyChanged -= this.ClientSetting_PropertyChanged;
      this.ConnectionController.PropertyChanged -= this.ConnectionController_PropertyChanged;
      this.PropertyChanged -= this.This_PropertyChanged;

      base.Cleanup();
    }

    #endregion
  }
}

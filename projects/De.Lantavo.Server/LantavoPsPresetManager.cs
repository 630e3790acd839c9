/*
 * Builds one system PostScript preset, marked active and tagged as System with Id 1, and adds it
 * to the system list that the base manager holds. The constructor passes the change kind, the
 * ps_presets.xml file name and both managers to the base class, which decides when InitSystemList
 * runs.
 */
using System;
using De.DorraRo;
using De.DorraRo.Model;
using Ninject;

namespace De.Lantavo.Server
{
  /// <summary>
  /// Provides the single built-in PostScript preset; user presets are kept in ps_presets.xml.
  /// </summary>
  public class LantavoPsPresetManager
    : LantavoPresetManager<LantavoPsPreset>
  {
    #region constructor

    /// <summary>
    /// Ninject supplies both managers through this constructor.
    /// </summary>
    [Inject]
    public LantavoPsPresetManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager)
      : base(LantavoChanges.LantavoPsPresetChanged, @"ps_presets.xml", sessionManager, settingManager, true, null, true)
    {
    }
    #endregion

    #region LantavoPresetSubManager implementation
    protected override void InitSystemList()
    {
      // SystemUserList must already exist when this runs; without it, the method fails with a
      // clear InvalidOperationException rather than a null dereference.
      if (SystemUserList == null)
      {
        throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", "SystemUserList"));
      }

      // add system PsPreset
      LantavoPsPreset psPreset =
        new LantavoPsPreset
          {
            Id = 1,
            IsActive = true,
            TagType = LantavoTagType.System,
          }.SetLocalizedDisplayName("PsPreset_Default_Name", "Default");

      // These settings define the factory default; changing them changes what every user sees as
      // Default.
      psPreset.Setting.ApplyTransparency = true;
      psPreset.Setting.MinFeatureSize = LantavoPostscriptMinFeatureSize._0_5;
      psPreset.Setting.MinLineWidth = LantavoPostscriptMinLineWidth._1_0;
      psPreset.Setting.NoInterpolation = true;
      psPreset.Setting.DitherPPI = 150;
      psPreset.Setting.ScreenFrequency = 90;
      psPreset.Setting.DitherMode = LantavoPostscriptDitherModeEx.Halftone;
      psPreset.Setting.ShowAnnotations = true;

      // The preset is fully configured before it is added, so the list receives it with every
      // setting in place.
      SystemUserList.AddListEntry(psPreset);
    }
    #endregion
  }
}

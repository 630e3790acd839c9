/*
 * Provides the preset manager for HPGL presets. It passes the file name hpgl_presets.xml and the
 * shared session and setting managers to the generic base, and seeds its system list with a single
 * built-in default preset.
 */
using System;
using Ninject;

using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
  public class LantavoHpglPresetManager : LantavoPresetManager<LantavoHpglPreset>
  {
    [Inject]
    public LantavoHpglPresetManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager)
      : base(LantavoChanges.LantavoHpglPresetManager, "hpgl_presets.xml", sessionManager, settingManager, true, null, true)
    {
    }

    // <see cref="ILantavoPresetManager.InitSystemList()"/>
    protected override void InitSystemList()
    {
      // The system list must already exist, since the default entry is added to it directly.
      if (SystemUserList == null)
      {
        throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", "SystemUserList"));
      }

      var defaultEntry = new LantavoHpglPreset
        {
          Id = 1,
          IsActive = true,
          TagType = LantavoTagType.System,
        }
        .SetLocalizedDisplayName("HpglPreset_Default_Name", "Default");
      // Fixed defaults: pen width and color taken from the file, compensated line raster with 0.5
      // compensation, round end caps, and photo raster at 0.95 density with centered RTL raster.
      defaultEntry.Setting.Merge = false;
      defaultEntry.Setting.SnapToSolid = false;
      defaultEntry.Setting.PenWidthByFile = true;
      defaultEntry.Setting.PenColorByFile = true;
      defaultEntry.Setting.LineRasterMode = LantavoHpglLineRasterMode.Compensated;
      defaultEntry.Setting.LineWidthCompensation = 0.5;
      defaultEntry.Setting.UseRoundEndCappings = true;
      defaultEntry.Setting.UsePhotoRasterMode = true;
      defaultEntry.Setting.RasterDensity = 0.95;
      defaultEntry.Setting.RtlRasterMode = LantavoHpglRtlRasterMode.Center;
      defaultEntry.Setting.AdditionalParameter = string.Empty;
      SystemUserList.AddListEntry(defaultEntry);
    }
  }
}

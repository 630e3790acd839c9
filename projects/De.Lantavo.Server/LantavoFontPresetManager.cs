using System;
using System.IO;
using System.Linq;
using Ninject;

using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
  /// <summary>
  /// Keeps the fonts that stamps can use: the font files of the resource folder "Font" (system fonts in "System",
  /// fonts added by clients in "User"), listed in "font_resources.xml". Fonts are stamp resources like images, so a
  /// change is reported to the clients with the resource change of images.
  /// </summary>
  public class LantavoFontPresetManager : LantavoPresetManager<LantavoFontEntry>, ILantavoFontPresetManager
  {
    #region Constants

    public const string FONT_FOLDER = "Font";
    public const string SYSTEM_SUBFOLDER = "System";
    public const string USER_SUBFOLDER = "User";

    #endregion // Constants

    #region Fields

    private readonly string _resourceFontAbsoluteFolder;
    private readonly string _resourceFontSystemAbsoluteFolder;
    private readonly string _resourceFontUserAbsoluteFolder;

    #endregion // Fields

    #region Constructors

    [Inject]
    public LantavoFontPresetManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager)
      : base(LantavoChanges.LantavoImagePresetManager, "font_resources.xml", sessionManager, settingManager, false, null, true)
    {
      var resourceDirectory = settingManager.ServerSetting.ResourceDirectory;
      if (!Directory.Exists(resourceDirectory))
      {
        throw new DirectoryNotFoundException(LantavoNewToolsPortable.ExceptionFormat("{0} not found: {1}", "ResourceDirectory", resourceDirectory));
      }

      _resourceFontAbsoluteFolder = Path.Combine(resourceDirectory, FONT_FOLDER);
      _resourceFontSystemAbsoluteFolder = Path.Combine(_resourceFontAbsoluteFolder, SYSTEM_SUBFOLDER);
      _resourceFontUserAbsoluteFolder = Path.Combine(_resourceFontAbsoluteFolder, USER_SUBFOLDER);
    }

    #endregion // Constructors

    #region Methods

    /// <see cref="LantavoPresetManager{TListEntry}.InitSystemList"/>
    protected override void InitSystemList()
    {
      InitList(LantavoTagType.System, false);
    }

    /// <see cref="ILantavoPresetManager.Initialize"/>
    [LantavoTraceEntryExit]
    public override void Initialize(bool doCheckList)
    {
      base.Initialize(doCheckList);

      LantavoNewTools.CheckOrCreateDirectory(_resourceFontAbsoluteFolder);
      LantavoNewTools.CheckOrCreateDirectory(_resourceFontSystemAbsoluteFolder);
      LantavoNewTools.CheckOrCreateDirectory(_resourceFontUserAbsoluteFolder);

      InitList(LantavoTagType.User, true);
    }

    public string ResolveFontPath(string fontSubpathName)
    {
      return Path.Combine(_resourceFontAbsoluteFolder, fontSubpathName);
    }

    public string CombinePathWithFileName(string fileNamePath)
    {
      return LantavoNewTools.CombinePathWithFileName(_resourceFontUserAbsoluteFolder, fileNamePath);
    }

    public bool AddFontEntry(string absoluteFileName)
    {
      if (Disposed)
      {
        throw new ObjectDisposedException(GetType().FullName);
      }
      if (!Initialized)
      {
        throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
      }

      var fileName = Path.GetFileName(absoluteFileName);
      if (string.Compare(absoluteFileName, Path.Combine(_resourceFontUserAbsoluteFolder, fileName), StringComparison.OrdinalIgnoreCase) == 0)
      {
        return AddFontEntry(fileName, LantavoTagType.User, 0, true);
      }
      if (string.Compare(absoluteFileName, Path.Combine(_resourceFontSystemAbsoluteFolder, fileName), StringComparison.OrdinalIgnoreCase) == 0)
      {
        return AddFontEntry(fileName, LantavoTagType.System, 0, true);
      }

      LantavoTracer.TraceWarning("Font {0} could not be added to list! Wrong path.", absoluteFileName);
      return false;
    }

    private void InitList(LantavoTagType tagType, bool autoId)
    {
      var absoluteFolder = tagType == LantavoTagType.System ? _resourceFontSystemAbsoluteFolder : _resourceFontUserAbsoluteFolder;
      if (Directory.Exists(absoluteFolder))
      {
        var id = 1;
        foreach (var fileNameWithPath in Directory.EnumerateFiles(absoluteFolder))
        {
          if (AddFontEntry(Path.GetFileName(fileNameWithPath), tagType, autoId ? 0 : id, false))
          {
            ++id;
          }
        }
      }
    }

    /// <summary>
    /// Adds the entry of a font file: its display name is the file name, its name the file name without extension.
    /// A known font that was deleted is shown again.
    /// </summary>
    private bool AddFontEntry(string fileName, LantavoTagType tagType, int id, bool usePresetManager)
    {
      var absoluteFileName = Path.Combine(_resourceFontAbsoluteFolder, tagType == LantavoTagType.System ? SYSTEM_SUBFOLDER : USER_SUBFOLDER, fileName);
      if (!File.Exists(absoluteFileName))
      {
        return false;
      }

      var fontEntry = new LantavoFontEntry
      {
        Id = id,
        DisplayName = fileName,
        IsActive = true,
        TagType = tagType,
        Name = Path.GetFileNameWithoutExtension(fileName),
        FontProperties = string.Empty,
        FontSource = LantavoFontSource.GettingStar,
      };

      var listEntry = Initialized
        ? ListOfEntries.FirstOrDefault(item => string.Compare(fontEntry.DisplayName, item.DisplayName, StringComparison.OrdinalIgnoreCase) == 0)
        : null;
      if (listEntry != null && listEntry.IsVisible)
      {
        return false;
      }

      if (usePresetManager)
      {
        AddUpdatePresets(new[] { fontEntry });
        return true;
      }
      if (listEntry != null)
      {
        fontEntry.Id = listEntry.Id;
        listEntry.CopyContentFrom(fontEntry);
        listEntry.IsVisible = true;
        return true;
      }
      return SystemUserList.AddListEntry(fontEntry);
    }

    #endregion // Methods
  }
}

/*
 * Keeps a preset list of image resources in step with the image files stored under the resource
 * directory's Image/System and Image/User folders. Initialize creates the folders, scans the User
 * folder into the list, and then re-measures every visible entry against its file. User entries
 * whose files changed are updated, and those whose files vanished are hidden. Each image's
 * physical size in millimetres is read from the file and its resolution. Entries hidden through
 * the preset update methods also have their image files deleted, so the list and the folders stay
 * consistent in both directions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Ninject;

using De.DorraRo;
using De.DorraRo.Exceptions;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
  public class LantavoImagePresetManager : LantavoPresetManager<LantavoImageEntry>, ILantavoImagePresetManager
  {
    #region Constants

    /// <summary>
    /// Resulting layout: &lt;ResourceDirectory&gt;/Image holds the System and User subfolders.
    /// Entry paths are stored relative to the Image folder as the subfolder joined with the file
    /// name, such as System\logo.png.
    /// </summary>
    public const string IMAGE_FOLDER = "Image";
    public const string SYSTEM_SUBFOLDER = "System";
    public const string USER_SUBFOLDER = "User";

    /// <summary>
    /// Dots per inch assumed when an image reports a resolution of zero.
    /// </summary>
    private const double DEFAULT_RESOLUTION = 300.0d;
    private const double MILLIMETER_PER_INCH = 25.4d;

    #endregion // Constants

    #region Fields

    /// <summary>
    /// All three are absolute and fixed at construction; the folders themselves are created only in
    /// Initialize.
    /// </summary>
    private readonly string _resourceImageAbsoluteFolder;
    private readonly string _resourceImageSystemAbsoluteFolder;
    private readonly string _resourceImageUserAbsoluteFolder;

    #endregion // Fields

    #region Constructors

    [Inject]
    public LantavoImagePresetManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager)
      : base(LantavoChanges.LantavoImagePresetManager, "image_resources.xml", sessionManager, settingManager, false, null, true)
    {
      // The resource directory must already exist; only the Image folders below it are created
      // later.
      var resourceDirectory = settingManager.ServerSetting.ResourceDirectory;
      if (!Directory.Exists(resourceDirectory))
      {
        throw new DirectoryNotFoundException(LantavoNewToolsPortable.ExceptionFormat("{0} not found: {1}", "ResourceDirectory", resourceDirectory));
      }

      _resourceImageAbsoluteFolder = Path.Combine(resourceDirectory, IMAGE_FOLDER);
      _resourceImageSystemAbsoluteFolder = Path.Combine(_resourceImageAbsoluteFolder, SYSTEM_SUBFOLDER);
      _resourceImageUserAbsoluteFolder = Path.Combine(_resourceImageAbsoluteFolder, USER_SUBFOLDER);
    }

    #endregion // Constructors

    #region Methods

    /// <see cref="LantavoPresetManager{TListEntry}.InitSystemList"/>
    protected override void InitSystemList()
    {
      // System images get consecutive ids starting at 1 and are added straight to the list, not
      // through the preset update path.
      InitList(LantavoTagType.System, false);
    }

    /// <see cref="ILantavoPresetManager.Initialize"/>
    [LantavoTraceEntryExit]
    public override void Initialize(bool doCheckList)
    {
      // Order matters: the folders must exist before InitUserList scans the User folder, and
      // CheckList runs last so it also sees the entries just added.
      base.Initialize(doCheckList);

      LantavoNewTools.CheckOrCreateDirectory(_resourceImageAbsoluteFolder);
      LantavoNewTools.CheckOrCreateDirectory(_resourceImageSystemAbsoluteFolder);
      LantavoNewTools.CheckOrCreateDirectory(_resourceImageUserAbsoluteFolder);

      InitUserList();

      CheckList();
    }

    /// <summary>
    /// Returns true only when the file exists, decodes as an image and both computed sizes are
    /// positive; otherwise both outputs are 0. Size is PhysicalDimension divided by resolution
    /// times 25.4, so a width of 600 at 300 dpi gives 600 / 300 * 25.4 = 50.8 mm.
    /// </summary>
    public static bool GetImageInfo(string fullFileName, out double widthMillimeter, out double heightMillimeter)
    {
      if (File.Exists(fullFileName))
      {
        using (var fileStream = new FileStream(fullFileName, FileMode.Open, FileAccess.Read))
        {
          try
          {
            // Image data is not validated on load. A stream that cannot be decoded throws
            // ArgumentException, which yields a false result. Other errors, such as failing to
            // open the file, are not caught here.
            using (var image = Image.FromStream(fileStream, false, false))
            {
              var horizontalResolution = image.HorizontalResolution != 0.0f ? image.HorizontalResolution : DEFAULT_RESOLUTION;
              var verticalResolution = image.VerticalResolution != 0.0f ? image.VerticalResolution : DEFAULT_RESOLUTION;
              widthMillimeter = image.PhysicalDimension.Width / horizontalResolution * MILLIMETER_PER_INCH;
              heightMillimeter = image.PhysicalDimension.Height / verticalResolution * MILLIMETER_PER_INCH;
            }
          }
          catch (ArgumentException)
          {
            widthMillimeter = 0.0d;
            heightMillimeter = 0.0d;
          }
        }
      }
      else
      {
        widthMillimeter = 0.0d;
        heightMillimeter = 0.0d;
      }

      return widthMillimeter > 0.0d && heightMillimeter > 0.0d;
    }

    public bool GetSystemImageInfo(string imageFileName, out double widthMillimeter, out double heightMillimeter, out string relativeImagePath)
    {
      // The relative path is set even when the lookup fails, so callers receive it in every case.
      relativeImagePath = Path.Combine(SYSTEM_SUBFOLDER, imageFileName);
      var absoluteImagePath = Path.Combine(_resourceImageAbsoluteFolder, relativeImagePath);

      return GetImageInfo(absoluteImagePath, out widthMillimeter, out heightMillimeter);
    }

    /// <summary>
    /// The argument is relative to the Image folder, such as an entry's RelativeFileName.
    /// </summary>
    public string ResolveImagePath(string imageSubpathName)
    {
      return Path.Combine(_resourceImageAbsoluteFolder, imageSubpathName);
    }

    public string CombinePathWithFileName(string fileNamePath)
    {
      return LantavoNewTools.CombinePathWithFileName(_resourceImageUserAbsoluteFolder, fileNamePath);
    }

    /// <summary>
    /// Accepts only a file lying directly in the User or System folder, comparing full paths
    /// case-insensitively; any other location is traced and rejected. The accepted entry gets id 0
    /// and goes through AddUpdatePresets, all under the write lock.
    /// </summary>
    public bool AddImageEntry(string absoluteFileName)
    {
      if (Disposed)
      {
        throw new ObjectDisposedException(GetType().FullName);
      }
      if (!Initialized)
      {
        throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
      }

      ReaderWriterLock.EnterWriteLock();
      try
      {
        bool entryAdded;

        var fileName = Path.GetFileName(absoluteFileName);

        var absoluteUserFileName = Path.Combine(_resourceImageUserAbsoluteFolder, fileName);
        if (string.Compare(absoluteFileName, absoluteUserFileName, StringComparison.OrdinalIgnoreCase) == 0)
        {
          entryAdded = AddImageEntry(fileName, LantavoTagType.User, 0, true);
        }
        else
        {
          var absoluteSystemFileName = Path.Combine(_resourceImageSystemAbsoluteFolder, fileName);
          if (string.Compare(absoluteFileName, absoluteSystemFileName, StringComparison.OrdinalIgnoreCase) == 0)
          {
            entryAdded = AddImageEntry(fileName, LantavoTagType.System, 0, true);
          }
          else
          {
            LantavoTracer.TraceWarning("Image {0} could not be added to list! Wrong path.", absoluteFileName);
            entryAdded = false;
          }
        }

        return entryAdded;
      }
      finally
      {
        ReaderWriterLock.ExitWriteLock();
      }
    }

    private void InitUserList()
    {
      InitList(LantavoTagType.User, true);
    }

    /// <summary>
    /// Adds every file in the folder for the tag. Without autoId the id counts only successes:
    /// files a, b and c with b unreadable get ids 1 and 2. With autoId every entry is passed id 0.
    /// Unknown tags select no folder and add nothing.
    /// </summary>
    private void InitList(LantavoTagType tagType, bool autoId)
    {
      if (SystemUserList == null)
      {
        throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", "SystemUserList"));
      }

      string absoluteFolder;
      switch (tagType)
      {
        case LantavoTagType.System:
          absoluteFolder = _resourceImageSystemAbsoluteFolder;
          break;

        case LantavoTagType.User:
          absoluteFolder = _resourceImageUserAbsoluteFolder;
          break;

        default:
          absoluteFolder = string.Empty;
          break;
      }

      if (!string.IsNullOrWhiteSpace(absoluteFolder) && Directory.Exists(absoluteFolder))
      {
        var fileNames = Directory.EnumerateFiles(absoluteFolder);

        var id = 1;
        string fileName;
        foreach (var fileNameWithPath in fileNames)
        {
          fileName = Path.GetFileName(fileNameWithPath);

          if (AddImageEntry(fileName, tagType, autoId ? 0 : id, false))
          {
            ++id;
          }
          else
          {
            LantavoTracer.TraceWarning("Image {0} could not be added to list!", fileNameWithPath);
          }
        }
      }
    }

    /// <summary>
    /// Builds an entry for the file in the tag's subfolder. Returns true only if the entry was
    /// added or an existing hidden entry was made visible again. Files that are missing or cannot
    /// be measured return false.
    /// </summary>
    private bool AddImageEntry(string fileName, LantavoTagType tagType, int id, bool usePresetManager)
    {
      var entryAdded = false;

      double widthMillimeter;
      double heightMillimeter;

      string subFolder;
      switch (tagType)
      {
        case LantavoTagType.System:
          subFolder = SYSTEM_SUBFOLDER;
          break;

        case LantavoTagType.User:
          subFolder = USER_SUBFOLDER;
          break;

        default:
          subFolder = string.Empty;
          break;
      }

      var absoluteFileName = Path.Combine(_resourceImageAbsoluteFolder, subFolder, fileName);
      if (File.Exists(absoluteFileName) && GetImageInfo(absoluteFileName, out widthMillimeter, out heightMillimeter))
      {
        LantavoImageEntry listEntry = null;
        var imageEntry = new LantavoImageEntry
        {
          Id = id,
          DisplayName = fileName,
          IsActive = true,
          TagType = tagType,
          RelativeFileName = Path.Combine(subFolder, fileName),
          ImageWidth = widthMillimeter,
          ImageHeight = heightMillimeter,
        };
        // Existing entries are looked up by relative path only once the manager reports
        // Initialized; before that every file is treated as new.
        if (Initialized)
        {
          listEntry = ListOfEntries.FirstOrDefault(item =>
            string.Compare(imageEntry.RelativeFileName, item.RelativeFileName, StringComparison.OrdinalIgnoreCase) == 0);
        }

        if (listEntry == null)
        {
          if (usePresetManager)
          {
            AddUpdatePresets(new[] { imageEntry });

            entryAdded = true;
          }
          else
          {
            entryAdded = SystemUserList.AddListEntry(imageEntry);
          }
        }
        else
        {
          // A hidden entry for the same file counts as deleted and is revived with the new
          // content.
          if (!listEntry.IsVisible)
          {
            if (usePresetManager)
            {
              AddUpdatePresets(new[] { imageEntry });
              entryAdded = true;
            }
            else
            {
              listEntry.CopyContentFrom(imageEntry, true);
              listEntry.IsVisible = true;
              entryAdded = true;
            }
          }
          else
          {
            // A visible entry for the same file is left unchanged and the call returns false;
            // differing content is only traced.
            if (!listEntry.ContentEquals(imageEntry))
            {
              LantavoTracer.TraceWarning("Image list-entry with same file {0} does not match image info!", imageEntry.RelativeFileName);
            }
          }
        }
      }

      return entryAdded;
    }

    /// <summary>
    /// Returns false if any visible entry's file is missing or unreadable; size mismatches alone
    /// keep it true. Only User entries are corrected in the list; System entries are traced but
    /// left as they are.
    /// </summary>
    private bool CheckList()
    {
      var listChecked = true;

      if (SystemUserList == null)
      {
        throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", "SystemUserList"));
      }

      if (Directory.Exists(_resourceImageAbsoluteFolder))
      {
        double widthMillimeter;
        double heightMillimeter;
        foreach (var listEntry in ListOfEntries)
        {
          if (listEntry.IsVisible)
          {
            var absoluteFileName = Path.Combine(_resourceImageAbsoluteFolder, listEntry.RelativeFileName);
            if (File.Exists(absoluteFileName) && GetImageInfo(absoluteFileName, out widthMillimeter, out heightMillimeter))
            {
              // Sizes are compared exactly, so any change in the file's pixel size or resolution
              // leads into this branch.
              if (listEntry.ImageWidth != widthMillimeter || listEntry.ImageHeight != heightMillimeter)
              {
                if (listEntry.TagType == LantavoTagType.User)
                {
                  LantavoTracer.TraceWarning("Image entry {0} has different width (expected: {1}, image:{2}) and height (expected: {3}, image:{4})! The image list entry will be updated.",
                    absoluteFileName, listEntry.ImageWidth, widthMillimeter, listEntry.ImageHeight, heightMillimeter);

                  var updateImageEntry = new LantavoImageEntry(listEntry)
                  {
                    ImageWidth = widthMillimeter,
                    ImageHeight = heightMillimeter,
                  };
                  SystemUserList.UpdateListEntry(updateImageEntry);
                }
                else
                {
                  LantavoTracer.TraceWarning("Image entry {0} has different width (expected: {1}, image:{2}) and height (expected: {3}, image:{4})!",
                    absoluteFileName, listEntry.ImageWidth, widthMillimeter, listEntry.ImageHeight, heightMillimeter);
                }
              }
            }
            else
            {
              if (listEntry.TagType == LantavoTagType.User)
              {
                LantavoTracer.TraceWarning("Image entry {0} not found or has unknown/invalid format! The image entry will be marked as deleted.", absoluteFileName);

                // Marking the User entry invisible treats it as deleted instead of removing it, so
                // a file restored later can revive it through AddImageEntry.
                var updateImageEntry = new LantavoImageEntry(listEntry)
                {
                  IsVisible = false,
                };
                SystemUserList.UpdateListEntry(updateImageEntry);
              }
              else
              {
                LantavoTracer.TraceWarning("Image entry {0} not found or has unknown/invalid format!", absoluteFileName);
              }

              listChecked = false;
            }
          }
        }
      }
      
      return listChecked;
    }

    /// see <see cref="ILantavoPresetManager{TListEntry}.AddUpdatePresets(IEnumerable{TListEntry})"/>
    public override void AddUpdatePresets(IEnumerable<LantavoImageEntry> entries)
    {
      // Base Method
      base.AddUpdatePresets(entries);

      // Delete Images of deleted Image Entries
      DeleteImagesOfDeletedImageEntries(entries);
    }

    // ILantavoPresetManager<LantavoImageEntry>
    /// see <see cref="ILantavoPresetManager{TListEntry}.AddUpdatePreset(TListEntry)"/>
    public override LantavoImageEntry AddUpdatePreset(LantavoImageEntry preset)
    {
      // The image file is removed only after the base update, and the decision uses the passed
      // preset's visibility rather than that of the returned entry.
      var imageEntry = base.AddUpdatePreset(preset);

      // Delete Image when the Image Entry has been deleted
      DeleteImagesOfDeletedImageEntries(new List<LantavoImageEntry>{ preset });

      return imageEntry;
    }

    private void DeleteImagesOfDeletedImageEntries(IEnumerable<LantavoImageEntry> entries)
    {
      // Delete Images which are referenced by an Image Entry which have been deleted
      if (entries != null)
      {
        // Only hidden entries are treated as deleted, and their file is resolved relative to the
        // Image folder. A failed delete is traced and the loop continues with the next entry; a
        // null sequence does nothing.
        foreach (var entry in entries.Where(x=> !x.IsVisible))
        {
          string filePath = ResolveImagePath(entry.RelativeFileName);
          try
          {
            LantavoNewTools.SecureOrNormalDeleteFile(filePath, false);
          }
          catch (LantavoOperationFailedException ex)
          {
            LantavoTracer.TraceException(ex);
          }
        }
      }
    }
    #endregion // Methods
  }

  /// <summary>
  /// Carries no data beyond the EventArgs base.
  /// </summary>
  public class LantavoLicenseChangedEventArgs: EventArgs
  {
    #region Constructors

    public LantavoLicenseChangedEventArgs()
    {
    }

    #endregion // Constructors
  }
}

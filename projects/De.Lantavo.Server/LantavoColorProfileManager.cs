/*
 * Builds the list of colour profiles the server offers: nine fixed system entries, plus a user
 * entry for each ICC or ICM file found in a ColorProfiles folder under the configured resource
 * directory. The constructor fixes that folder path. The InitSystemList override requires the
 * inherited list to exist, adds the fixed entries, scans the folder, and finally marks user
 * entries inactive when their file is gone. For each file found, GetIcmColorSpace reads the header
 * and decides whether the file is added and which icon it gets. Files whose colour space cannot be
 * mapped are left out.
 */
namespace De.Lantavo.Server
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using System.IO;

    using De.DorraRo;
    using De.DorraRo.Model;

    /// <summary>
    /// Keeps system and user profiles in one inherited SystemUserList, where they are told apart
    /// only by TagType.
    /// </summary>
    public class LantavoColorProfileManager : LantavoPresetManager<LantavoColorProfile>, ILantavoColorProfileProvider
    {
        /// <summary>
        /// Subfolder of the resource directory that ReadLocalProfiles scans; it is combined into
        /// _colorProfileAbsoluteFolder once, in the constructor.
        /// </summary>
        private const string COLOR_PROFILE_FOLDER = "ColorProfiles";

        /// <summary>
        /// File names of the fixed profiles, stored as bare names without a folder, unlike user
        /// entries, whose FileName is the full path returned by the directory scan.
        /// </summary>
        private const string _iccProfileSrgb = "sRGB_IEC61966-2-1_noBPC.icc";
        private const string _iccProfileLab = "lab.icm";
        private const string _iccProfileSwop = "SWOP2006_Coated5_GCR_bas.icc";
        private const string _iccProfileEuroscale = "ISOcoated.icc";
        private const string _iccProfileEuroscaleV2 = "ISOcoated_v2_eci.icc";
        private const string _iccProfileCadColors = "cad_colors_rgb.icm";
        private const string _iccProfileDorrelorCad = "DORRELOR_CAD_RGB.icm";
        private const string _iccProfileDorrelor2300 = "DORRELOR2300_RGB.icm";
        private const string _iccProfileDorrelor720 = "dorrelor129-g20-comp.icm";
        private const string _iccProfileDeviceCmyk = "ps_emulate_cmyk.icc";

        /// <summary>
        /// Ids of the fixed profiles, each assigned to exactly one entry in InitSystemList; user
        /// profiles read from disk are given no Id there.
        /// </summary>
        public const int IccIdSRgb = 1;
        public const int IccIdSwop = 2;
        public const int IccIdEuroscale = 3;
        public const int IccIdCadColors = 4;
        public const int IccIdDorrelorCad = 5;
        public const int IccIdDorrelor2300 = 6;
        public const int IccIdEuroscaleV2 = 7;
        public const int IccIdDorrelor720 = 8;
        public const int IccIdDeviceCmyk = 9;

        /// <summary>
        /// Absolute path of the local profile folder, set once in the constructor; the folder
        /// itself may still not exist, which ReadLocalProfiles only logs.
        /// </summary>
        private string _colorProfileAbsoluteFolder = string.Empty;


        #region ctors
        [Ninject.Inject]
        public LantavoColorProfileManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager)
            : base(LantavoChanges.ColorProfileChanged, "colorprofiles.xml", sessionManager, settingManager, false, null, true)
        {
            string resourceFolder = settingManager.ServerSetting.ResourceDirectory;
            // The resource directory must exist when the manager is constructed, or construction
            // fails; the ColorProfiles subfolder is not required at this point.
            if (!Directory.Exists(resourceFolder))
            {
                throw new DirectoryNotFoundException(LantavoNewToolsPortable.ExceptionFormat("{0} not found: {1}", "ResourceDirectory", resourceFolder));
            }

            this._colorProfileAbsoluteFolder = Path.Combine(resourceFolder, COLOR_PROFILE_FOLDER);
        }
        #endregion

        /// <summary>
        /// Fills the inherited list in a fixed order: the nine system entries, then the files from
        /// disk, then the orphan check, so that the check covers every User entry present at the
        /// end.
        /// </summary>
        protected override void InitSystemList()
        {
            // Guard: SystemUserList must already exist before this runs, otherwise the first
            // AddListEntry below would throw a NullReferenceException.
            if (this.SystemUserList == null)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", "SystemUserList"));
            }

            // One variable is reused for each fixed entry, but a new object is created each time
            // before it is added, so the list holds nine distinct entries.
            LantavoColorProfile item;
            
            // System entries pair an RGB colour space with the SRgb icon and CMYK with the Cmyk
            // icon, the same pairing ReadLocalProfiles derives for files from disk.
            item = new LantavoColorProfile()
            {
                Id = IccIdSRgb,
                DisplayName = "sRgb",
                FileName = _iccProfileSrgb,
                InputColorManagementColorSpace = LantavoColorManagementColorSpace.Rgb,
                IconKey = LantavoColorProfileIconKey.SRgb,
                TagType = LantavoTagType.System,
                IsActive = true
            };
            this.SystemUserList.AddListEntry(item);

            item = new LantavoColorProfile()
            {
                Id = IccIdSwop,
                DisplayName = "SWOP",
                FileName = _iccProfileSwop,
                InputColorManagementColorSpace = LantavoColorManagementColorSpace.Cmyk,
                IconKey = LantavoColorProfileIconKey.Cmyk,
                TagType = LantavoTagType.System,
                IsActive = true
            };
            this.SystemUserList.AddListEntry(item);

            item = new LantavoColorProfile()
            {
                Id = IccIdEuroscale,
                DisplayName = "EuroScale",
                FileName = _iccProfileEuroscale,
                InputColorManagementColorSpace = LantavoColorManagementColorSpace.Cmyk,
                IconKey = LantavoColorProfileIconKey.Cmyk,
                TagType = LantavoTagType.System,
                IsActive = true
            };
            this.SystemUserList.AddListEntry(item);

            item = new LantavoColorProfile()
            {
                Id = IccIdCadColors,
                DisplayName = "CAD Colors",
                FileName = _iccProfileCadColors,
                InputColorManagementColorSpace = LantavoColorManagementColorSpace.Rgb,
                IconKey = LantavoColorProfileIconKey.SRgb,
                TagType = LantavoTagType.System,
                IsActive = true
            };
            this.SystemUserList.AddListEntry(item);

            item = new LantavoColorProfile()
            {
                Id = IccIdDorrelorCad,
                DisplayName = "DORRELOR CAD",
                FileName = _iccProfileDorrelorCad,
                InputColorManagementColorSpace = LantavoColorManagementColorSpace.Rgb,
                IconKey = LantavoColorProfileIconKey.SRgb,
                TagType = LantavoTagType.System,
                IsActive = true
            };
            this.SystemUserList.AddListEntry(item);

            item = new LantavoColorProfile()
            {
                Id = IccIdDorrelor2300,
                DisplayName = "DORRELOR 2300",
                FileName = _iccProfileDorrelor2300,
                InputColorManagementColorSpace = LantavoColorManagementColorSpace.Rgb,
                IconKey = LantavoColorProfileIconKey.SRgb,
                TagType = LantavoTagType.System,
                IsActive = true
            };
            this.SystemUserList.AddListEntry(item);

            item = new LantavoColorProfile()
            {
                Id = IccIdEuroscaleV2,
                DisplayName = "EuroScale V2",
                FileName = _iccProfileEuroscaleV2,
                InputColorManagementColorSpace = LantavoColorManagementColorSpace.Cmyk,
                IconKey = LantavoColorProfileIconKey.Cmyk,
                TagType = LantavoTagType.System,
                IsActive = true
            };
            this.SystemUserList.AddListEntry(item);

            item = new LantavoColorProfile()
            {
                Id = IccIdDorrelor720,
                DisplayName = "DORRELOR 720",
                FileName = _iccProfileDorrelor720,
                InputColorManagementColorSpace = LantavoColorManagementColorSpace.Rgb,
                IconKey = LantavoColorProfileIconKey.SRgb,
                TagType = LantavoTagType.System,
                IsActive = true
            };
            this.SystemUserList.AddListEntry(item);

            item = new LantavoColorProfile()
            {
                Id = IccIdDeviceCmyk,
                DisplayName = "Device CMYK",
                FileName = _iccProfileDeviceCmyk,
                InputColorManagementColorSpace = LantavoColorManagementColorSpace.Cmyk,
                IconKey = LantavoColorProfileIconKey.Cmyk,
                TagType = LantavoTagType.System,
                IsActive = true
            };
            this.SystemUserList.AddListEntry(item);

            this.ReadLocalProfiles();
            // Runs after the scan, so a User entry whose file has gone stays in the list but is
            // marked inactive rather than removed.
            this.CheckForOrphans();
        }

        /// <summary>
        /// Adds one User entry per file in the profile folder whose extension is .icm or .icc in
        /// any letter case and whose header maps to RGB, CMYK or Lab; other files are passed over
        /// without a trace message.
        /// </summary>
        private void ReadLocalProfiles()
        {
            if (Directory.Exists(this._colorProfileAbsoluteFolder))
            {
                // EnumerateFiles without a search option lists only the folder's top level and
                // yields full paths. The duplicate test below compares those paths with stored
                // FileName values using case-sensitive ordinal equality, so a file is skipped only
                // when an entry holds exactly that path string.
                foreach (string icmFile in Directory.EnumerateFiles(this._colorProfileAbsoluteFolder))
                {
                    // check if this icm file is already in the list of loaded profiles
                    if (!this.SystemUserList.InnerList.Any(x => x.FileName == icmFile))
                    {
                        // Upper-casing makes the test case-insensitive: "Press.Icc" gives ".ICC"
                        // and passes, while "notes.txt" gives ".TXT" and is skipped.
                        string extension = Path.GetExtension(icmFile).ToUpperInvariant();
                        if (extension == ".ICM" || extension == ".ICC")
                        {
                            // The display name is the file name without extension, so "Press.icc"
                            // becomes "Press". IconKey starts as None and is replaced below for
                            // RGB and CMYK. Building this entry opens and reads the file through
                            // GetIcmColorSpace.
                            LantavoColorProfile item = new LantavoColorProfile()
                            {
                                DisplayName = Path.GetFileNameWithoutExtension(icmFile),
                                FileName = icmFile,
                                InputColorManagementColorSpace = GetIcmColorSpace(icmFile),
                                IconKey = LantavoColorProfileIconKey.None,
                                TagType = LantavoTagType.User,
                                IsActive = true
                            };

                            // A file whose header could not be read or mapped comes back Undefined
                            // and is not added.
                            if (item.InputColorManagementColorSpace != LantavoColorManagementColorSpace.Undefined)
                            {
                                // Only CMYK and RGB change the icon; a profile mapped to Lab is
                                // added with IconKey None.
                                switch (item.InputColorManagementColorSpace)
                                {
                                    case LantavoColorManagementColorSpace.Cmyk:
                                        item.IconKey = LantavoColorProfileIconKey.Cmyk;
                                        break;
                                    case LantavoColorManagementColorSpace.Rgb:
                                        item.IconKey = LantavoColorProfileIconKey.SRgb;
                                        break;
                                }

                                this.SystemUserList.AddListEntry(item);

                                LantavoTracer.TraceInfo("The custom profile {0} was added from {1}.", item.DisplayName, icmFile);
                            }
                        }
                    }
                }
            }
            else
            {
                // A missing folder is not treated as an error: the scan is skipped and only the
                // fixed entries are added.
                LantavoTracer.TraceWarning("No local profile folder found at {0}. Working with fixed profiles only.", this._colorProfileAbsoluteFolder);
            }
        }

        /// <summary>
        /// Sets IsActive on every User entry from whether a file exists at its FileName. System
        /// entries are not checked, so they stay active whatever is on disk. A User entry is never
        /// removed here, and it becomes active again if its file reappears before the next call.
        /// </summary>
        private void CheckForOrphans()
        {
            foreach (LantavoColorProfile item in this.SystemUserList.InnerList.Where(x => x.TagType == LantavoTagType.User))
            {
                item.IsActive = File.Exists(item.FileName);
            }
        }

        #region aux types

        #region ColorSpaceType = enumeration

        /// <summary>
        /// Source : https://code.msdn.microsoft.com/Determining-the-color-928feefe
        /// The values taken by the ColorSpace member variable of an ICC profile
        /// as identified in http://www.color.org/ICC1v42.pdf chapter 9.2.5, Table 19
        /// For documentation and descriptions see the ICC.1:2010 profile standard
        /// publishedatwww.color.org
        /// </summary>

        private enum ColorSpaceType : uint
        {
            /// <summary>
            /// CIE XYZ (PCSXYZ)
            /// </summary>
            CIEXYZ = 0x58595A20,

            /// <summary>
            /// CIE Lab (PCSLAB)
            /// </summary>
            CIELAB = 0x4C616220,

            /// <summary>
            /// CIE Luv
            /// </summary>
            CIELUV = 0x4C757620,

            /// <summary>
            /// YCbCr
            /// </summary>
            YCbCr = 0x59436272,

            /// <summary>
            /// CIE Yxy
            /// </summary>
            CIEYxy = 0x59787920,

            /// <summary>
            /// RGB
            /// </summary>
            RGB = 0x52474220,

            /// <summary>
            /// Gray
            /// </summary>
            Gray = 0x47524159,

            /// <summary>
            /// HSV
            /// </summary>
            HSV = 0x48535620,

            /// <summary>
            /// HLS
            /// </summary>
            HLS = 0x484C5320,

            /// <summary>
            /// CMYK
            /// </summary>
            CMYK = 0x434D594B,

            /// <summary>
            /// CMY
            /// </summary>
            CMY = 0x434D5920,

            /// <summary>
            /// 2 colour
            /// </summary>
            Color2 = 0x32434c52,

            /// <summary>
            /// 3 colour
            /// </summary>
            Color3 = 0x33434c52,

            /// <summary>
            /// 4 colour
            /// </summary>
            Color4 = 0x34434c52,

            /// <summary>
            /// 5 colour
            /// </summary>
            Color5 = 0x35434c52,

            /// <summary>
            /// 6 colour
            /// </summary>
            Color6 = 0x36434c52,

            /// <summary>
            /// 7 colour
            /// </summary>
            Color7 = 0x37434c52,

            /// <summary>
            /// 8 colour
            /// </summary>
            Color8 = 0x38434c52,

            /// <summary>
            /// 9 colour
            /// </summary>
            Color9 = 0x39434c52,

            /// <summary>
            /// 10 colour
            /// </summary>
            Color10 = 0x41434c52,

            /// <summary>
            /// 11 colour
            /// </summary>
            Color11 = 0x42434c52,

            /// <summary>
            /// 12 colour
            /// </summary>
            Color12 = 0x43434c52,

            /// <summary>
            /// 13 colour
            /// </summary>
            Color13 = 0x44434c52,

            /// <summary>
            /// 14 colour
            /// </summary>
            Color14 = 0x45434c52,

            /// <summary>
            /// 15 colour
            /// </summary>
            Color15 = 0x46434c52,
        }

        #endregion
        
        #endregion

        /// <summary>
        /// Returns Lab, Rgb or Cmyk from the profile header. It returns Undefined when the file
        /// cannot be opened, when fewer than 8 bytes come back from offset 16 (for example, a file
        /// under 24 bytes long), when the connection space is not Lab, or when the data colour
        /// space is anything else. Any exception is traced and swallowed, so callers only ever see
        /// Undefined.
        /// </summary>
        private static LantavoColorManagementColorSpace GetIcmColorSpace(string icmFile)
        {
            LantavoColorManagementColorSpace colorSpace = LantavoColorManagementColorSpace.Undefined;

            try
            {
                // The stream is opened read-only, and the using block disposes it even when
                // seeking or reading throws.
                using (FileStream fileStream = new FileStream(icmFile, FileMode.Open, FileAccess.Read))
                {
                    // Go to section 'Profile Header' - http://www.color.org/ICC1v42.pdf
                    // 16th Byte in the profile header encodes the color space type in which the profile operates
                    fileStream.Seek(16, SeekOrigin.Begin);
                    byte[] headerInfo = new byte[8];

                    // Read 8 bytes from the 16th byte in the profile header i.e. bytes 16-24
                    // Taken into a byte array
                    // These 8 bytes will be further divided into 4 bytes (32bits)
                    // First 4 - data color space Signature
                    // Second 4 - profile connection space

                    int count = fileStream.Read(headerInfo, 0, 8);
                    // A short read leaves the result Undefined rather than parsing partial data.
                    if (count == 8)
                    {
                        // First, check if the system is a little-endian system
                        // If yes, reverse the array and then call ToUInt32 method
                        // Operation: Get 4 bytes from the byte array as integer value
                        // Then update the corresponding ColorSpaceType enumeration

                        if (BitConverter.IsLittleEndian)
                        {
                            // Each four-byte field in the header is stored big-endian. Reversing
                            // each half on its own lets BitConverter on a little-endian host
                            // produce the same uint values as the enum constants. Reversing all
                            // eight bytes at once would also swap the two fields.
                            Array.Reverse(headerInfo, 0, 4);
                            Array.Reverse(headerInfo, 4, 4);
                        }
                        // Casting an unknown value to ColorSpaceType does not throw; the value
                        // simply matches no case below and the result stays Undefined.
                        ColorSpaceType dataCs = (ColorSpaceType)BitConverter.ToUInt32(headerInfo, 0);
                        uint profCsVal = BitConverter.ToUInt32(headerInfo, 4);

                        // Only profiles whose connection space is Lab are mapped. An RGB data
                        // space paired with an XYZ connection space still returns Undefined, and
                        // ReadLocalProfiles then leaves that file out.
                        if (profCsVal == (uint)ColorSpaceType.CIELAB)
                        {
                            switch (dataCs)
                            {
                                case ColorSpaceType.CIELAB:
                                    // CIELAB Color
                                    colorSpace = LantavoColorManagementColorSpace.Lab;
                                    break;
                                case ColorSpaceType.RGB:
                                    // RGB Color
                                    colorSpace = LantavoColorManagementColorSpace.Rgb;
                                    break;
                                case ColorSpaceType.CMYK:
                                    // CMYK
                                    colorSpace = LantavoColorManagementColorSpace.Cmyk;
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex, "Cannot read ICC file {0}", icmFile);
            }

            return colorSpace;
        }
    }
}

/*
 * Value structs passed to and from the native graphics engine by marshalling. Sequential layout
 * with Pack = 1 means field order, field types and array sizes must match the native side byte for
 * byte, with no padding. Fixed-size arrays are declared with ByValArray and SizeConst. Several
 * structs start with a Version field that readers check before trusting later fields, as in
 * LantavoInitParams.ToString and CopyScannerStatus.
 */
namespace De.Lantavo.GraphicsEngine.ManagedCore {
    using System.Runtime.InteropServices;

    /* the following types are marshalled for value - do not change without due consideration! */

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    internal struct LantavoInitParams {
        /// <summary>
        /// ToString shows TmpDir only when Version is at least 4.
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public int Version;
        [MarshalAs(UnmanagedType.I4)]
        public int Ps;
        /// <summary>
        /// Fixed 261-char buffer holding NUL-terminated text.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 261, ArraySubType = UnmanagedType.LPWStr)]
        public char[] TmpDir;

        /// <summary>
        /// Formats with the invariant culture. The directory part is the text before the first NUL,
        /// or the whole buffer if there is none, and it is left out when Version is below 4 or
        /// TmpDir is null.
        /// </summary>
        public override string ToString() {
            if (Version >= 4 && TmpDir != null) {
                int endpos = System.Array.IndexOf(TmpDir, '\0');
                endpos = endpos == -1 ? TmpDir.Length : endpos;
                string dir = new string(TmpDir, 0, endpos);
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "Version={0}, PS={1}, TMPDIR='{2}'", this.Version, this.Ps, dir);
            } else {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "Version={0}, PS={1}", this.Version, this.Ps);
            }
        }
    }

    /// <summary>
    /// Because of Pack = 1, each bool takes one byte and every field follows the previous one
    /// directly. The palette is 256 three-byte entries.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LantavoGraphicsInfoTransferStruct {
        [MarshalAs(UnmanagedType.I4)]
        public int Version;
        [MarshalAs(UnmanagedType.R8)]
        public double ResolutionX;
        [MarshalAs(UnmanagedType.R8)]
        public double ResolutionY;
        [MarshalAs(UnmanagedType.I8)]
        public long Width;
        [MarshalAs(UnmanagedType.I8)]
        public long Height;
        [MarshalAs(UnmanagedType.U4)]
        public uint BitsPerPlane;
        [MarshalAs(UnmanagedType.U4)]
        public uint ColorSpace;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] PlaneColor;
        [MarshalAs(UnmanagedType.U1)]
        public bool HeightUncertain;
        [MarshalAs(UnmanagedType.U4)]
        public uint BytesPerLine;
        [MarshalAs(UnmanagedType.U1)]
        public bool HasPalette;
        [MarshalAs(UnmanagedType.U1)]
        public bool HasColor;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public LantavoRgbStruct[] Palette;
    }

    /// <summary>
    /// Three fixed 256-int arrays laid out one after another.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LantavoHistogramStruct {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public int[] Red;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public int[] Green;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public int[] Blue;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LantavoRgbStruct {
        [MarshalAs(UnmanagedType.U1)]
        public byte Red;
        [MarshalAs(UnmanagedType.U1)]
        public byte Green;
        [MarshalAs(UnmanagedType.U1)]
        public byte Blue;
    }

    /// <summary>
    /// Two one-byte flags. CopyPageDetailsBase reads an array of these by slot position.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LantavoSizeDetectColorSpaceInfo {
        [MarshalAs(UnmanagedType.U1)]
        public bool found;
        [MarshalAs(UnmanagedType.U1)]
        public bool hasIcc;
    }


    /// <summary>
    /// The 16-slot arrays are paired by index: PlaneColor[i] is the plane code for
    /// PlaneCoverage[i]. That size is the NumberOfPlaneEntries loop bound in CopyAccountingData.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LantavoCoverageStruct {
        [MarshalAs(UnmanagedType.I4)]
        public int Version;
        [MarshalAs(UnmanagedType.R8)]
        public double Coverage;
        [MarshalAs(UnmanagedType.R8)]
        public double NonwhiteCoverage;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public double[] PlaneCoverage;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.U1)]
        public byte[] PlaneColor;
    }

    /// <summary>
    /// Version decides which later fields CopyScannerStatus reads: FirmwareVersion from 2 and
    /// SerialNumber from 3.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    internal struct LantavoScannerStatusReturn {
        [MarshalAs(UnmanagedType.I4)]
        public int Version;

        [MarshalAs(UnmanagedType.I4)]
        public int Status;

        [MarshalAs(UnmanagedType.I4)]
        public int PaperStatus;

        [MarshalAs(UnmanagedType.I4)]
        public int ButtonStatus;

        /// <summary>
        /// Both buffers hold 261 chars of NUL-terminated text and are cut at the first '\0' when
        /// read.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 261, ArraySubType = UnmanagedType.LPWStr)]
        public char[] FirmwareVersion;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 261, ArraySubType = UnmanagedType.LPWStr)]
        public char[] SerialNumber;
    }
}

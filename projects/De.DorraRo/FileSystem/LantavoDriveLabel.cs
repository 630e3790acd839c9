/*
 * Looks up the shell display name of a drive path such as "C:\" through two shell32 calls. The
 * first parses the path into an item ID list, and the second asks for that item's normal display
 * name. The returned Unicode buffer is copied into a managed string and then freed. Any non-zero
 * result from either call makes the method return null.
 */
using System;
using System.Runtime.InteropServices;

namespace De.DorraRo.FileSystem
{
	/// <summary>
	/// Summary description for DriveLabel.
	/// </summary>
	public class LantavoDriveLabel
	{
		public static string GetDriveLabel(string driveNameAsLetterColonBackslash)
		{
			IntPtr pidl = IntPtr.Zero;
			uint attributesIn = 0, attributesOut = 0;
			// A zero HRESULT means success, and pidl then holds the parsed item ID list used by
			// the next call.
			uint parseResult = NativeMethods.SHParseDisplayName(driveNameAsLetterColonBackslash, IntPtr.Zero, out pidl, attributesIn, out attributesOut);
			if(parseResult == 0)
			{
				IntPtr name;
				uint nameResult = NativeMethods.SHGetNameFromIDList(pidl, SIGDN.NORMALDISPLAY, out name);
				if(nameResult == 0)
				{
					string nativeString = Marshal.PtrToStringUni(name);
					// The shell allocates the name with the COM task allocator, so it is copied
					// first and then released with FreeCoTaskMem.
					Marshal.FreeCoTaskMem(name);
					return nativeString;
				}
			}
			return null;
		}


		private static class NativeMethods
		{
			const string SHELL = "shell32.dll";

			[DllImport(SHELL, CharSet = CharSet.Unicode, EntryPoint = "SHParseDisplayName")]
			public static extern uint SHParseDisplayName(string pszName, IntPtr zero, out IntPtr ppidl, uint sfgaoIn, out uint psfgaoOut);

			[DllImport(SHELL, CharSet = CharSet.Unicode, EntryPoint = "SHGetNameFromIDList")]
			public static extern uint SHGetNameFromIDList(IntPtr pidl, SIGDN sigdnName, out IntPtr ppszName);
		}

		/// <summary>
		/// Values passed as the sigdnName argument of SHGetNameFromIDList; GetDriveLabel uses
		/// NORMALDISPLAY.
		/// </summary>
		private enum SIGDN : uint
		{
			NORMALDISPLAY = 0,
			PARENTRELATIVEPARSING = 0x80018001,
			PARENTRELATIVEFORADDRESSBAR = 0x8007c001,
			DESKTOPABSOLUTEPARSING = 0x80028000,
			PARENTRELATIVEEDITING = 0x80031001,
			DESKTOPABSOLUTEEDITING = 0x8004c000,
			FILESYSPATH = 0x80058000,
			URL = 0x80068000,
			PARENTRELATIVEFORUI = 0x80094001,
			PARENTRELATIVE = 0x80080001
		} ;
	}
}

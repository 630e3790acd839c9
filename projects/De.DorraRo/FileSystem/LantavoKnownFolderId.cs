using System;

namespace De.DorraRo.FileSystem
{
	/// <summary>
	/// A special folder, with properties allowing retrieving the associated
	/// FOLDERID or CSIDL.
	/// Add additional entries as required.
	/// </summary>
	public class LantavoKnownFolderId
	{
		#region Properties

		public System.Guid GUID{ get; private set; }
		public string DisplayName{ get; private set; }
		public LantavoFolderType FolderType{ get; private set; }
		public string DefaultPath{ get; private set; }

		/// <summary>
		/// Null when no CSIDL matches this folder.
		/// </summary>
		public LantavoCSIDL? CSIDL{ get; private set; }
		/// <summary>
		/// Null when the .NET SpecialFolder enum has no member for this folder.
		/// </summary>
		public Environment.SpecialFolder? SpecialFolder{ get; private set; }

		#endregion

		#region Constructor

		/// <summary>
		/// Stores the values exactly as given, with no checks. GUID is the known folder id.
		/// </summary>
		public LantavoKnownFolderId(Guid guid, string displayName, LantavoFolderType folderType, string defaultPath, LantavoCSIDL? csidl, Environment.SpecialFolder? specialFolder)
		{
			GUID = guid;
			DisplayName = displayName;
			FolderType = folderType;
			DefaultPath = defaultPath;
			CSIDL = csidl;
			SpecialFolder = specialFolder;
		}

		#endregion
	}
}

namespace De.Lantavo.OfflineServer {
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.IO;

	using Server;
	using De.DorraRo;

	/// <summary>
	///  Gets all static data of the Offline-Server. 
	/// </summary>
	[Serializable]
	public class LantavoServerStaticData : ILantavoServerStaticData {
		/// <summary>
		///  Ctor. 
		/// </summary>
		public LantavoServerStaticData(bool isOfflineServer) {
			// Only the database and resource directories come from the app settings; all other
			// values below are fixed in code.
			LantavoServerSetting ss = LantavoSettingManager.GetStaticValuesFromAppSettings(isOfflineServer);
			this.DatabaseDirectory = ss.DatabaseDirectory;
			this.ResourceDirectory = ss.ResourceDirectory;
			// With a resource directory of C:\Res this gives C:\Res\Image\System.
			this.SystemImagesDirectory = Path.Combine(ss.ResourceDirectory, "Image", "System");
			this.UserImagesDirectory = Path.Combine(ss.ResourceDirectory, "Image", "User");
			this.SystemFileNamePrefix = "system_";
			this.UserFileNamePrefix = "user_";
			// System preset files are switched off and user preset files are on.
			this.SystemFileEnabled = false;
			this.UserFileEnabled = true;
			this.ActivationFileNamePrefix = "active_";
			this.PresetsFileVersion = 3;

			// Keys are preset type names, values are the base file names; the file name prefixes
			// above are meant to be combined with these names.
			this.PresetFileBaseNames = new Dictionary<string, string> {
				{ "LantavoScanQualityPreset", "scan_quality_presets.xml" }, 
				{ "LantavoFontEntry", "font_resources.xml" }, 
				{ "LantavoImageEntry", "image_resources.xml" }, 
				{ "LantavoStampPreset", "stamp_presets.xml" }, 
				{ "LantavoPageSize", "page_sizes.xml" }, 
				{ "LantavoPageSizeGroup", "page_size_groups.xml" }, 
				{ "LantavoPageSizeMainGroup", "page_size_main_groups.xml" }, 
				{ "LantavoFileFormatOutputPreset", "file_format_output_presets.xml" }, 
				{ "LantavoUserAccountingManagerData", "accounting.xml" }, 
				{ "LantavoAccountingItem", "accounting_items.csv" }, 
				{ "LantavoJobTemplate", "jobtemplates.xml" }, 
			};

			// One line per value, in the order set above, followed by one line per preset entry.
			this.InfoLines = new List<string>();
			this.InfoLines.Add(string.Format(CultureInfo.InvariantCulture, LantavoServerStaticData.InfoLinesFormat2, "==", "DatabaseDirectory", this.DatabaseDirectory));
			this.InfoLines.Add(string.Format(CultureInfo.InvariantCulture, LantavoServerStaticData.InfoLinesFormat2, "==", "ResourceDirectory", this.ResourceDirectory));
			this.InfoLines.Add(string.Format(CultureInfo.InvariantCulture, LantavoServerStaticData.InfoLinesFormat2, "==", "SystemImagesDirectory", this.SystemImagesDirectory));
			this.InfoLines.Add(string.Format(CultureInfo.InvariantCulture, LantavoServerStaticData.InfoLinesFormat2, "==", "UserImagesDirectory", this.UserImagesDirectory));
			this.InfoLines.Add(string.Format(CultureInfo.InvariantCulture, LantavoServerStaticData.InfoLinesFormat3, "==", "SystemFileNamePrefix", this.SystemFileNamePrefix, this.SystemFileEnabled ? "enabled" : "disabled"));
			this.InfoLines.Add(string.Format(CultureInfo.InvariantCulture, LantavoServerStaticData.InfoLinesFormat3, "==", "UserFileNamePrefix", this.UserFileNamePrefix, this.UserFileEnabled ? "enabled" : "disabled"));
			this.InfoLines.Add(string.Format(CultureInfo.InvariantCulture, LantavoServerStaticData.InfoLinesFormat2, "==", "ActivationFileNamePrefix", this.ActivationFileNamePrefix));
			this.InfoLines.Add(string.Format(CultureInfo.InvariantCulture, LantavoServerStaticData.InfoLinesFormat2, "==", "PresetsFileVersion", this.PresetsFileVersion));
			foreach (var kvp in this.PresetFileBaseNames) {
				// Preset entries use the => marker to set them apart from the == lines of single
				// values.
				this.InfoLines.Add(string.Format(CultureInfo.InvariantCulture, LantavoServerStaticData.InfoLinesFormat2, "=>", kvp.Key, kvp.Value));
			}
		}

		/// <summary>
		/// The name is left-aligned and padded to 30 columns; with DatabaseDirectory and C:\Db the
		/// line is the name, 13 spaces, then == C:\Db.
		/// </summary>
		private const string InfoLinesFormat2 = "{1,-30} {0} {2}";
		/// <summary>
		/// Adds the enabled or disabled state in parentheses after the value.
		/// </summary>
		private const string InfoLinesFormat3 = "{1,-30} {0} {2} ({3})";



		#region ILantavoServerStaticData Members ------------------------------------------------------
		/// <summary>
		///  Directory where the database resides. 
		/// </summary>
		public string DatabaseDirectory { get; }

		/// <summary>
		///  Resource directory. 
		/// </summary>
		public string ResourceDirectory { get; }

		/// <summary>
		///  Directory for system images used for stamps. 
		/// </summary>
		public string SystemImagesDirectory { get; }

		/// <summary>
		///  Directory for user images used for stamps. 
		/// </summary>
		public string UserImagesDirectory { get; }

		/// <summary>
		///  String of characters that is a prefix for system presets files. 
		/// </summary>
		public string SystemFileNamePrefix { get; }

		/// <summary>
		///  String of characters that is a prefix for user presets files. 
		/// </summary>
		public string UserFileNamePrefix { get; }

		/// <summary>
		///  Flag, if system presets file(s) should be read. 
		/// </summary>
		public bool SystemFileEnabled { get; }

		/// <summary>
		///  Flag, if user presets file(s) should be read. 
		/// </summary>
		public bool UserFileEnabled { get; }

		/// <summary>
		///  Prefix for activation files. 
		/// </summary>
		public string ActivationFileNamePrefix { get; }

		/// <summary>
		///  Version of the presets (*.xml) files. 
		/// </summary>
		public int PresetsFileVersion { get; }

		/// <summary>
		///  The list of basenames for presets. 
		/// </summary>
		public IReadOnlyDictionary<string, string> PresetFileBaseNames { get; }

		/// <summary>
		///  All static data as a list of text lines. 
		/// </summary>
		public IList<string> InfoLines { get; }
		#endregion ILantavoServerStaticData Members ---------------------------------------------------
	}
}

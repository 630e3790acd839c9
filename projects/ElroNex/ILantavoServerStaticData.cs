namespace De.Lantavo.OfflineServer {
	using System.Collections.Generic;

	/// <summary>
	///  The static data of a server: its directories and the names and versions of its preset files. 
	/// </summary>
	public interface ILantavoServerStaticData {
		/// <summary>
		///  Directory where the database resides. 
		/// </summary>
		string DatabaseDirectory { get; }

		/// <summary>
		///  Resource directory. 
		/// </summary>
		string ResourceDirectory { get; }

		/// <summary>
		///  Directory of the system images. 
		/// </summary>
		string SystemImagesDirectory { get; }

		/// <summary>
		///  Directory of the user images. 
		/// </summary>
		string UserImagesDirectory { get; }

		/// <summary>
		///  Prefix of the system preset files. 
		/// </summary>
		string SystemFileNamePrefix { get; }

		/// <summary>
		///  Prefix of the user preset files. 
		/// </summary>
		string UserFileNamePrefix { get; }

		/// <summary>
		///  Whether the system preset files are written. 
		/// </summary>
		bool SystemFileEnabled { get; }

		/// <summary>
		///  Whether the user preset files are written. 
		/// </summary>
		bool UserFileEnabled { get; }

		/// <summary>
		///  Prefix of the activation (active id) files. 
		/// </summary>
		string ActivationFileNamePrefix { get; }

		/// <summary>
		///  Version of the preset files. 
		/// </summary>
		int PresetsFileVersion { get; }

		/// <summary>
		///  Base name of the preset file of each preset type, by type name. 
		/// </summary>
		IReadOnlyDictionary<string, string> PresetFileBaseNames { get; }

		/// <summary>
		///  Lines describing the data, for tracing. 
		/// </summary>
		IList<string> InfoLines { get; }
	}
}

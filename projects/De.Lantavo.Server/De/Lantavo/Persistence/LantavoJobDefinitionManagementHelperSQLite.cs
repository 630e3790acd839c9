/*
 * Configures the SQLite helper for the job-definition database with the SQLite creation script and
 * four SQLite migration scripts, leaving migration detection to its base class.
 */
namespace De.Lantavo.Persistence
{
	public sealed class LantavoJobDefinitionManagementHelperSQLite : LantavoDatabaseManagementHelperSQLite
	{
		private const string _DatabaseScriptFileName = "LantavoJobDefinitionModel.sqlite.sql";
		public LantavoJobDefinitionManagementHelperSQLite(string databaseName, string databaseFileDirectory) : base(databaseName, databaseFileDirectory, "LantavoJobDefinitionModel.sqlite.sql", LantavoJobDefinitionManagementHelperSQLite._MigrationScriptFileNames)
		{
		}
		/// <summary>
		/// Same 001 to 004 numbering as the SQL Server scripts.
		/// </summary>
		private static readonly string[] _MigrationScriptFileNames = new string[]
		{
			"LantavoJobDefinitionModel.migration001.sqlite.sql",
			"LantavoJobDefinitionModel.migration002.sqlite.sql",
			"LantavoJobDefinitionModel.migration003.sqlite.sql",
			"LantavoJobDefinitionModel.migration004.sqlite.sql"
		};
	}
}

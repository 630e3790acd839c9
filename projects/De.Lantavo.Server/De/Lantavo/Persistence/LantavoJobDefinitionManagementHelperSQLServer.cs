/*
 * Configures the SQL Server helper for the job-definition database with its creation script and
 * four migration scripts, and tells the base class which migration an existing schema has reached
 * by checking for one table.
 */
using System.Data.Common;
namespace De.Lantavo.Persistence
{
	public sealed class LantavoJobDefinitionManagementHelperSQLServer : LantavoDatabaseManagementHelperSQLServer
	{
		private const string _DatabaseScriptFileName = "LantavoJobDefinitionModel.edmx.sql";
		public LantavoJobDefinitionManagementHelperSQLServer(string databaseName, string databaseFileDirectory) : base(databaseName, databaseFileDirectory, "LantavoJobDefinitionModel.edmx.sql", LantavoJobDefinitionManagementHelperSQLServer._MigrationScriptFileNames)
		{
		}
		/// <summary>
		/// With no LantavoPackingSheetDatas table the schema is taken to be at migration 1;
		/// otherwise at 0.
		/// </summary>
		public override int DetectMigrationNumber(DbConnection dbConnection)
		{
			if (!base.TableExists(dbConnection, "LantavoPackingSheetDatas"))
			{
				return 1;
			}
			return 0;
		}
		/// <summary>
		/// Listed in numeric order 001 to 004 and handed to the base class through the constructor;
		/// static initialization completes before any instance is built.
		/// </summary>
		private static readonly string[] _MigrationScriptFileNames = new string[]
		{
			"LantavoJobDefinitionModel.migration001.sql",
			"LantavoJobDefinitionModel.migration002.sql",
			"LantavoJobDefinitionModel.migration003.sql",
			"LantavoJobDefinitionModel.migration004.sql"
		};
	}
}

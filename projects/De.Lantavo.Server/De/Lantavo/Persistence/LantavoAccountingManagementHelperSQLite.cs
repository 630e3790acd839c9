/*
 * Configures a SQLite helper for the accounting database. It names the creation script and the two
 * migration scripts, and hands them with the database name and directory to the SQLite base
 * helper.
 */
namespace De.Lantavo.Persistence
{
    using System.Data.Common;

    public sealed class LantavoAccountingManagementHelperSQLite : LantavoDatabaseManagementHelperSQLite
    {
        private const string _DatabaseScriptFileName = "LantavoAccountingModel.sqlite.sql";
        /// <summary>
        /// The base exposes these names as MigrationScriptFileNames, and their directory is the
        /// Migrations folder beside the entry assembly.
        /// </summary>
        private static readonly string[] _MigrationScriptFileNames = new[]
        {
            "LantavoAccountingModel.migration001.sqlite.sql",
            "LantavoAccountingModel.migration002.sqlite.sql",
        };

        public LantavoAccountingManagementHelperSQLite(string databaseName, string databaseFileDirectory)
            : base(databaseName, databaseFileDirectory, _DatabaseScriptFileName, _MigrationScriptFileNames)
        { }
    }
}

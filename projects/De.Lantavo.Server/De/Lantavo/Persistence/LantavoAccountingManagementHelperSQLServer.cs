/*
 * Configures a SQL Server helper for the accounting database. It hands the database name and file
 * directory to the SQL Server base helper, together with null for both the creation script and the
 * migration script list.
 */
namespace De.Lantavo.Persistence
{
    using De.DorraRo;
    using System;
    using System.Data.Common;

    public sealed class LantavoAccountingManagementHelperSQLServer : LantavoDatabaseManagementHelperSQLServer
    {
        /// <summary>
        /// Both constants are null, so the base receives no creation script name and no migration
        /// list for this database kind.
        /// </summary>
        private const string _DatabaseScriptFileName = null;
        private const string[] _MigrationScriptFileNames = null;

        public LantavoAccountingManagementHelperSQLServer(string databaseName, string databaseFileDirectory)
            : base(databaseName, databaseFileDirectory, _DatabaseScriptFileName, _MigrationScriptFileNames)
        { }

        public override int DetectMigrationNumber(DbConnection dbConnection)
        {
            LantavoTracer.TraceThisCannotHappen("Detecting the migration number of database '{0}' is not implemented.", DatabaseName);
            throw new NotImplementedException("Detecting the migration number of a SQL Server accounting database is not implemented.");
        }
    }
}

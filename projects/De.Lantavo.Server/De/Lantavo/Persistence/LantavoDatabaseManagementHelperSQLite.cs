/*
 * Implements the base helper for a database stored in a single SQLite file, so there is no server
 * to start, select or initialise. Those hooks do nothing, and the creation command is empty
 * because opening a connection creates the file. Existence is taken from the caller's check of the
 * file, made before connecting. Every connection uses one connection string built in the
 * constructor, which turns on foreign keys, WAL journaling and text Guids. TableExists asks
 * sqlite_master with a bound parameter.
 */
namespace De.Lantavo.Persistence
{
    using De.DorraRo;
    using System;
    using System.Data.Common;
    using System.Data.SQLite;
    using System.IO;

    public abstract class LantavoDatabaseManagementHelperSQLite : LantavoDatabaseManagementHelper
    {
        /// <summary>
        /// The same suffix builds DatabaseFileName in the base and DataSource in
        /// GetConnectionString, so DatabaseFilePath and the connection name the same file.
        /// </summary>
        private const string _DatabaseFileSuffix = ".sqlite";

        private readonly string _managementConnectionString;

        protected LantavoDatabaseManagementHelperSQLite(string databaseName, string databaseFileDirectory, string databaseScriptFileName, string[] migrationScriptFileNames)
            : base(true, databaseName, databaseFileDirectory, _DatabaseFileSuffix, databaseScriptFileName, migrationScriptFileNames)
        {
            // Runs after the base constructor, so DatabaseName and DatabaseFileDirectory are
            // already set.
            _managementConnectionString = GetConnectionString(DatabaseName, DatabaseFileDirectory);
        }

        public override DbConnection CreateConnection()
        {
            // Each call returns a new, unopened connection that the caller opens and disposes.
            return new SQLiteConnection(_managementConnectionString);
        }

        public override void UseDatabase(DbConnection dbConnection)
        {
            // There is no distinct USE DATABASE statement with SQLite.
        }
        
        public override bool DatabaseExists(DbConnection dbConnection, bool databaseFileExistsInitially)
        {
            // Only the caller's check from before connecting is used, because opening a connection
            // creates the file, so a later check would always find it.
            return databaseFileExistsInitially;
        }

        public override bool TableExists(DbConnection dbConnection, string tableName)
        {
            using (var command = dbConnection.CreateCommand())
            {
                // The name is bound, not spliced, so quotes in it cannot break the query. The '='
                // compares with SQLite's default binary collation, so case must match the stored
                // name.
                command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE [type]='table' AND [name]=@tableName";
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@tableName";
                // A null name is bound as empty text, which matches no table, so the result is
                // false.
                parameter.Value = tableName ?? string.Empty;
                command.Parameters.Add(parameter);
                // SQLite returns COUNT(*) as a 64-bit integer, and Convert.ToInt64 accepts it
                // boxed.
                return Convert.ToInt64(command.ExecuteScalar()) > 0;
            }
        }
        
        public override int DetectMigrationNumber(DbConnection dbConnection)
        {
            LantavoTracer.TraceThisCannotHappen("Detecting the migration number of database '{0}' is not implemented.", DatabaseName);
            throw new NotImplementedException("Detecting the migration number of a SQLite database is not implemented.");
        }

        public override void DropDatabase(DbConnection dbConnection)
        {
            LantavoTracer.TraceThisCannotHappen("Dropping database '{0}' is not implemented.", DatabaseName);
            throw new NotImplementedException("Dropping a SQLite database is not implemented.");
        }

        public override string CommandTextForCreateDatabase(bool databaseFileExists)
        {
            // Database files are created by the SQLite driver.
            return string.Empty;
        }

        /// <summary>
        /// SQLite has no schema or database prefix here, so names go into SQL bare.
        /// </summary>
        public override string TableFullName(string tableName)
        {
            return tableName;
        }

        /// <summary>
        /// There is no server-side state to clean up for a file database.
        /// </summary>
        public override void CleanupOnMissingDatabaseFile()
        {
        }

        public override void StartDatabaseServer(bool renew)
        {
        }

        public override void InitializeDatabaseServer(DbConnection dbConnection)
        {
        }

        /// <summary>
        /// Static so LantavoJobDefinitionContext can build its provider string without a helper
        /// instance.
        /// </summary>
        public static string GetConnectionString(string databaseName, string databaseDirectory)
        {
            var sqliteConnectionStringBuilder = new SQLiteConnectionStringBuilder
            {
                ForeignKeys = true,
                // https://system.data.sqlite.org/index.html/doc/trunk/www/journal.wiki
                JournalMode = SQLiteJournalModeEnum.Wal,
                // Guids are kept as text: the Entity Framework provider passes a Guid key in a query
                // as text, so a Guid stored as a blob would never be found.
                BinaryGUID = false,
            };
            // If either argument is null, DataSource stays unset and the string carries only the
            // options.
            if (databaseName != null && databaseDirectory != null)
            {
                // For example, ("Jobs", "data") gives data\Jobs.sqlite on Windows, matching
                // DatabaseFilePath for the same inputs.
                sqliteConnectionStringBuilder.DataSource = Path.Combine(databaseDirectory, databaseName + _DatabaseFileSuffix);
            }
            return sqliteConnectionStringBuilder.ConnectionString;
        }
    }
}

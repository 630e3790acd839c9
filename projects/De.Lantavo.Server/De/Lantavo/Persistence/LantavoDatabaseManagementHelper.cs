/*
 * Holds the names, paths and SQL text shared by the database-kind helpers, while subclasses supply
 * connections, existence checks, creation and server steps. The constructor derives every path
 * once: the database file sits in the given directory, and the scripts sit beside the entry
 * assembly. The command-text builders put table names through the subclass's TableFullName. The
 * SQLite flag picks the dialect: the text length, the current-time function, and the catalog used
 * to list tables.
 */
namespace De.Lantavo.Persistence
{
    using De.DorraRo;
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.IO;
    using System.Reflection;

    public abstract class LantavoDatabaseManagementHelper
    {
        /// <summary>
        /// Set once by the constructor; it only picks SQLite or SQL Server fragments in the
        /// CommandText methods.
        /// </summary>
        private bool _isSQLite;
        private const string _MigrationScriptFolder = "Migrations";

        public abstract DbConnection CreateConnection();
        public abstract void UseDatabase(DbConnection dbConnection);
        public abstract bool DatabaseExists(DbConnection dbConnection, bool databaseFileExistsInitially);
        public abstract bool TableExists(DbConnection dbConnection, string tableName);
        public abstract int DetectMigrationNumber(DbConnection dbConnection);
        public abstract void DropDatabase(DbConnection dbConnection);
        public abstract string CommandTextForCreateDatabase(bool databaseFileExists);
        public abstract string TableFullName(string tableName);
        public abstract void CleanupOnMissingDatabaseFile();
        public abstract void StartDatabaseServer(bool renew);
        public abstract void InitializeDatabaseServer(DbConnection dbConnection);

        public string AssemblyVersion { get; }
        public string DatabaseName { get; }
        public string DatabaseFileDirectory { get; }
        public string DatabaseFileName { get; }
        public string DatabaseFilePath { get; }
        public string DatabaseScriptFileDirectory { get; }
        public string DatabaseScriptFileName { get; }
        public string MigrationScriptFileDirectory { get; }
        public IReadOnlyList<string> MigrationScriptFileNames { get; }
        public string MigrationTableName { get; }

        protected LantavoDatabaseManagementHelper(bool isSQLite, string databaseName, string databaseFileDirectory, string databaseFileSuffix, string databaseScriptFileName, string[] migrationScriptFileNames)
        {
            _isSQLite = isSQLite;
            // GetEntryAssembly returns null when called from unmanaged code; the executing
            // assembly then supplies the script directory and version.
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var assemblyDirectory = Path.GetDirectoryName(assembly.Location);
            // This version string is what CommandTextForInsertIntoMigrationTable records unless
            // the caller asks to omit it.
            AssemblyVersion = assembly.GetName().Version.ToString();
            DatabaseName = databaseName;
            DatabaseFileDirectory = databaseFileDirectory;
            // For example, name "Jobs" with suffix ".sqlite" gives "Jobs.sqlite", and
            // DatabaseFilePath joins it to DatabaseFileDirectory.
            DatabaseFileName = DatabaseName + databaseFileSuffix;
            DatabaseFilePath = Path.Combine(DatabaseFileDirectory, DatabaseFileName);
            DatabaseScriptFileDirectory = assemblyDirectory;
            DatabaseScriptFileName = databaseScriptFileName;
            MigrationScriptFileDirectory = Path.Combine(assemblyDirectory, _MigrationScriptFolder);
            MigrationScriptFileNames = migrationScriptFileNames;
            MigrationTableName = "__LantavoMigrationHistory";
        }

        public string CommandTextForCreateMigrationTable()
        {
            // For example, on SQLite this yields a table named __LantavoMigrationHistory with an
            // nvarchar(4000) version column, while SQL Server uses nvarchar(max) and the name from
            // its TableFullName.
            return LantavoNewToolsPortable.InvariantFormat("CREATE TABLE {0} ([MigrationNumber] int NOT NULL, [AssemblyVersion] nvarchar({1}) NOT NULL, [InsertionDate] datetime NOT NULL)", TableFullName(MigrationTableName), _isSQLite ? "4000" : "max");
        }

        public string CommandTextForInsertIntoMigrationTable(int migrationNumber, bool omitAssembly)
        {
            // Values are inlined rather than parameterised; the version sits inside quotes, and
            // omitAssembly stores ''. Migration 2 on SQLite gives VALUES (2, '<version>',
            // datetime('now')).
            return LantavoNewToolsPortable.InvariantFormat("INSERT INTO {0} ([MigrationNumber], [AssemblyVersion], [InsertionDate]) VALUES ({1}, '{2}', {3})", TableFullName(MigrationTableName), migrationNumber, omitAssembly ? string.Empty : AssemblyVersion, _isSQLite ? "datetime('now')" : "GETDATE()");
        }

        public string CommandTextForSelectMax(string columnName, string tableName)
        {
            // Placeholder {0} is the table and {1} the column, so ("MigrationNumber",
            // MigrationTableName) gives SELECT MAX([MigrationNumber]) FROM the table. MAX over an
            // empty table returns NULL.
            return LantavoNewToolsPortable.InvariantFormat("SELECT MAX([{1}]) FROM {0}", TableFullName(tableName), columnName);
        }

        public string CommandTextForSelectTableNames()
        {
            // SQLite lists every table in sqlite_master; SQL Server lists only base tables of
            // DatabaseName, inserted unbracketed into the three-part name.
            return _isSQLite ? LantavoNewToolsPortable.InvariantFormat("SELECT [name] FROM sqlite_master WHERE [type]='table'") : LantavoNewToolsPortable.InvariantFormat("SELECT [TABLE_NAME] FROM {0}.INFORMATION_SCHEMA.TABLES WHERE [TABLE_TYPE]='BASE TABLE'", DatabaseName);
        }
    }
}

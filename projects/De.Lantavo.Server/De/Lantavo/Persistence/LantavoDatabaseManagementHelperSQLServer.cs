/*
 * Manages a SQL Server LocalDB database for the persistence layer. It builds connection strings
 * for the MSSQLLocalDB instance, checks whether the database and its tables exist, and emits
 * CREATE and DROP statements with escaped names. It restarts and shares the instance by running
 * sqllocaldb commands from a temporary batch file. Connections from CreateConnection have no
 * initial catalog, so callers switch to the database with UseDatabase once DatabaseExists reports
 * it. StartDatabaseServer gathers the batch output in static fields filled by process event
 * handlers and traces it when the process ends. InitializeDatabaseServer then raises the
 * instance's user instance timeout to its maximum and logs the old and new values.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Text;
using De.DorraRo;
namespace De.Lantavo.Persistence
{
	public abstract class LantavoDatabaseManagementHelperSQLServer : LantavoDatabaseManagementHelper
	{
		/// <summary>
		/// Named instance used as DataSource in every connection string; the trace messages and the
		/// batch lines repeat the same literal.
		/// </summary>
		private const string _SqlDataSource = "(LocalDB)\\MSSQLLocalDB";
		private const string _SqlServerName = "MSSQLLocalDB";
		/// <summary>
		/// Range, in minutes, for the 'user instance timeout' option; SetSqlServerTimeout clamps to
		/// it and InitializeDatabaseServer labels a value that sits at either end.
		/// </summary>
		private const int _SqlServerTimeoutMin = 5;
		private const int _SqlServerTimeoutMax = 65535;
		private const string _SchemaName = "dbo";
		private const string _TransactionLogFileSuffix = "_log.ldf";
		private const string _DatabaseFileSuffix = ".mdf";
		private readonly string _managementConnectionString;
		private readonly string _transactionLogFilePath;
		/// <summary>
		/// Static, so shared by all instances. The buffer is non-null only while
		/// StartDatabaseServer runs a batch, which makes a second concurrent call return early. The
		/// flag turns true once any stderr line arrives.
		/// </summary>
		private static StringBuilder _processOutput;
		private static bool? _processOutputContainsError;
		protected LantavoDatabaseManagementHelperSQLServer(string databaseName, string databaseFileDirectory, string databaseScriptFileName, string[] migrationScriptFileNames) : base(false, databaseName, databaseFileDirectory, ".mdf", databaseScriptFileName, migrationScriptFileNames)
		{
			// With no database name the string has no InitialCatalog or AttachDBFilename and opens
			// the instance's default database, so the helper can query, create or drop the
			// database before it exists.
			this._managementConnectionString = LantavoDatabaseManagementHelperSQLServer.GetConnectionString(null, null);
			// The log file sits next to the data file: directory C:\Data and name Jobs give
			// C:\Data\Jobs_log.ldf. CREATE DATABASE and CleanupOnMissingDatabaseFile use this same
			// path.
			this._transactionLogFilePath = Path.Combine(base.DatabaseFileDirectory, base.DatabaseName + "_log.ldf");
		}
		public override DbConnection CreateConnection()
		{
			return new SqlConnection(this._managementConnectionString);
		}
		public override void UseDatabase(DbConnection dbConnection)
		{
			// Needs an open connection and an existing database, otherwise ChangeDatabase throws.
			dbConnection.ChangeDatabase(base.DatabaseName);
		}
		public override bool DatabaseExists(DbConnection dbConnection, bool databaseFileExistsInitially)
		{
			object databaseId;
			using (DbCommand dbCommand = dbConnection.CreateCommand())
			{
				// DB_ID yields NULL for an unknown name, and ExecuteScalar returns that as
				// DBNull.Value, so the result is true only for an existing database.
				dbCommand.CommandText = "SELECT DB_ID(@databaseName)";
				DbParameter dbParameter = dbCommand.CreateParameter();
				dbParameter.ParameterName = "@databaseName";
				dbParameter.Value = base.DatabaseName ?? string.Empty;
				dbCommand.Parameters.Add(dbParameter);
				databaseId = dbCommand.ExecuteScalar();
			}
			return !DBNull.Value.Equals(databaseId);
		}
		public override bool TableExists(DbConnection dbConnection, string tableName)
		{
			object objectId;
			using (DbCommand dbCommand = dbConnection.CreateCommand())
			{
				// The 'U' type limits the lookup to user tables. The three-part name from
				// TableFullName makes the check independent of the connection's current database.
				dbCommand.CommandText = "SELECT OBJECT_ID(@tableName, 'U')";
				DbParameter dbParameter = dbCommand.CreateParameter();
				dbParameter.ParameterName = "@tableName";
				dbParameter.Value = this.TableFullName(tableName) ?? string.Empty;
				dbCommand.Parameters.Add(dbParameter);
				objectId = dbCommand.ExecuteScalar();
			}
			return !DBNull.Value.Equals(objectId);
		}
		public override void DropDatabase(DbConnection dbConnection)
		{
			LantavoTracer.TraceInfo("Dropping database '{0}'.", new object[]
			{
				base.DatabaseName
			});
			try
			{
				using (DbCommand dbCommand = dbConnection.CreateCommand())
				{
					dbCommand.CommandText = LantavoNewToolsPortable.InvariantFormat("DROP DATABASE [{0}]", new object[]
					{
						LantavoDatabaseManagementHelperSQLServer.EscapeSqlIdentifier(base.DatabaseName)
					});
					dbCommand.ExecuteNonQuery();
				}
			}
			catch (SqlException ex)
			{
				// A SqlException with number 5120 is ignored and the method returns normally; any
				// other number is rethrown with its original stack.
				if (ex.Number != 5120)
				{
					throw;
				}
			}
		}
		public override string CommandTextForCreateDatabase(bool databaseFileExists)
		{
			// Name Jobs gives CREATE DATABASE [Jobs] ON (NAME=[Jobs_Dat],
			// FILENAME='<DatabaseFilePath>') LOG ON (NAME=[Jobs_Log],
			// FILENAME='C:\Data\Jobs_log.ldf'). When the data file already exists, FOR ATTACH is
			// appended so the existing files are reused instead of new ones being created.
			return LantavoNewToolsPortable.InvariantFormat("CREATE DATABASE [{0}] ON (NAME=[{0}_Dat], FILENAME='{1}') LOG ON (NAME=[{0}_Log], FILENAME='{2}')", new object[]
			{
				LantavoDatabaseManagementHelperSQLServer.EscapeSqlIdentifier(base.DatabaseName),
				LantavoDatabaseManagementHelperSQLServer.EscapeSqlLiteral(base.DatabaseFilePath),
				LantavoDatabaseManagementHelperSQLServer.EscapeSqlLiteral(this._transactionLogFilePath)
			}) + (databaseFileExists ? " FOR ATTACH" : "");
		}
		public override string TableFullName(string tableName)
		{
			// Produces the name without brackets, e.g. Jobs.dbo.LantavoPackingSheetDatas.
			return LantavoNewToolsPortable.InvariantFormat("{0}.{1}.{2}", new object[]
			{
				base.DatabaseName,
				"dbo",
				tableName
			});
		}
		public override void CleanupOnMissingDatabaseFile()
		{
			if (File.Exists(this._transactionLogFilePath))
			{
				LantavoTracer.TraceInfo("Deleting orphaned transaction log file because database file does not exist. Database '{0}'.", new object[]
				{
					base.DatabaseName
				});
			}
			// Deleting a missing file does not throw, so the delete runs every time and only the
			// trace depends on the file being there.
			File.Delete(this._transactionLogFilePath);
		}
		public override void StartDatabaseServer(bool renew)
		{
			string userName = WindowsIdentity.GetCurrent().Name.Split(new char[]
			{
				'\\'
			})[1].ToUpperInvariant();
			string shareName = "KCS_" + userName;
			if (renew)
			{
				LantavoTracer.TraceWarning("Renewing SqlServer '{0}' shared as '{1}'.", new object[]
				{
					"(LocalDB)\\MSSQLLocalDB",
					shareName
				});
			}
			else
			{
				LantavoTracer.TraceInfo("Starting SqlServer '{0}' shared as '{1}'.", new object[]
				{
					"(LocalDB)\\MSSQLLocalDB",
					shareName
				});
			}
			string batchFilePath = null;
			// A non-null buffer means another call is still collecting output, so this call does
			// nothing beyond the warning.
			if (LantavoDatabaseManagementHelperSQLServer._processOutput != null)
			{
				LantavoTracer.TraceWarning("ProcessOutput already initialized.", new object[0]);
				return;
			}
			try
			{
				LantavoDatabaseManagementHelperSQLServer._processOutput = new StringBuilder("Output from process calling SqlLocalDB:");
				LantavoDatabaseManagementHelperSQLServer._processOutputContainsError = new bool?(false);
				batchFilePath = LantavoNewTools.GetTempFileName("bat");
				// Doubling % stops cmd from treating it as a variable reference inside the batch
				// file.
				string batchShareName = shareName.Replace("%", "%%");
				using (StreamWriter streamWriter = new StreamWriter(batchFilePath))
				{
					streamWriter.WriteLine("@SETLOCAL");
					// With ECHO ON and the prompt '=> ', every command is echoed to stdout before
					// its output, so the traced log shows which sqllocaldb step printed what.
					streamWriter.WriteLine("@PROMPT $Q$G$S");
					streamWriter.WriteLine("@ECHO ON");
					streamWriter.WriteLine("sqllocaldb info MSSQLLocalDB");
					// The instance is stopped and unshared before it is shared again. With renew
					// it is also deleted between unshare and share.
					streamWriter.WriteLine("sqllocaldb stop MSSQLLocalDB");
					streamWriter.WriteLine("sqllocaldb unshare \".\\" + batchShareName + "\"");
					if (renew)
					{
						streamWriter.WriteLine("sqllocaldb delete MSSQLLocalDB");
					}
					streamWriter.WriteLine("sqllocaldb share MSSQLLocalDB \"" + batchShareName + "\"");
					streamWriter.WriteLine("sqllocaldb start MSSQLLocalDB");
					streamWriter.WriteLine("sqllocaldb info MSSQLLocalDB");
				}
				using (Process process = new Process())
				{
					process.StartInfo.FileName = batchFilePath;
					// Redirection requires UseShellExecute to be false. Both streams are read
					// asynchronously through the static handlers, so neither pipe fills up and
					// blocks the batch.
					process.StartInfo.UseShellExecute = false;
					process.StartInfo.RedirectStandardError = true;
					process.StartInfo.RedirectStandardOutput = true;
					process.ErrorDataReceived += new DataReceivedEventHandler(LantavoDatabaseManagementHelperSQLServer.Process_ErrorDataReceived);
					process.OutputDataReceived += new DataReceivedEventHandler(LantavoDatabaseManagementHelperSQLServer.Process_OutputDataReceived);
					process.Start();
					process.BeginErrorReadLine();
					process.BeginOutputReadLine();
					process.WaitForExit();
					process.ErrorDataReceived -= new DataReceivedEventHandler(LantavoDatabaseManagementHelperSQLServer.Process_ErrorDataReceived);
					process.OutputDataReceived -= new DataReceivedEventHandler(LantavoDatabaseManagementHelperSQLServer.Process_OutputDataReceived);
				}
			}
			catch (Exception ex)
			{
				// Failures are traced and not thrown, so the caller continues even when the
				// instance could not be restarted.
				LantavoTracer.TraceException(ex);
			}
			finally
			{
				// Always removes the batch file. Traces the collected lines at error level if any
				// stderr line arrived, otherwise at info level, then clears both static fields so
				// the next call can run.
				if (batchFilePath != null)
				{
					File.Delete(batchFilePath);
				}
				if (LantavoDatabaseManagementHelperSQLServer._processOutput != null)
				{
					string[] outputLines = LantavoNewToolsPortable.SplitLines(LantavoDatabaseManagementHelperSQLServer._processOutput.ToString());
					if (LantavoDatabaseManagementHelperSQLServer._processOutputContainsError.HasValue && LantavoDatabaseManagementHelperSQLServer._processOutputContainsError.Value)
					{
						LantavoTracer.TraceError(outputLines);
					}
					else
					{
						LantavoTracer.TraceInfo(outputLines);
					}
				}
				LantavoDatabaseManagementHelperSQLServer._processOutput = null;
				LantavoDatabaseManagementHelperSQLServer._processOutputContainsError = null;
			}
		}
		public override void InitializeDatabaseServer(DbConnection dbConnection)
		{
			// The value read back after the change is the one logged, so the log shows what the
			// server reports rather than what was requested.
			int previousTimeout = LantavoDatabaseManagementHelperSQLServer.GetSqlServerTimeout(dbConnection);
			LantavoDatabaseManagementHelperSQLServer.SetSqlServerTimeout(dbConnection, _SqlServerTimeoutMax);
			int currentTimeout = LantavoDatabaseManagementHelperSQLServer.GetSqlServerTimeout(dbConnection);
			string format = "SqlServer timeout ('user instance timeout') is '{1}'{2}. (It was '{0}'.)";
			object[] formatArgs = new object[3];
			// Minutes are shown as days, hours and minutes: 65535 gives 45d 12h 15m and 5 gives 0d
			// 0h 5m.
			formatArgs[0] = TimeSpan.FromMinutes((double)previousTimeout).ToString("d\\d\\ h\\h\\ m\\m", CultureInfo.InvariantCulture);
			formatArgs[1] = TimeSpan.FromMinutes((double)currentTimeout).ToString("d\\d\\ h\\h\\ m\\m", CultureInfo.InvariantCulture);
			string limitNote;
			// Compares the value read back, so a note appears only when the server reports exactly
			// 5 or 65535; a failed read of -1 gets none.
			switch (currentTimeout)
			{
			case _SqlServerTimeoutMin:
				limitNote = " (the minimum)";
				break;
			case _SqlServerTimeoutMax:
				limitNote = " (the maximum)";
				break;
			default:
				limitNote = "";
				break;
			}
			formatArgs[2] = limitNote;
			LantavoTracer.TraceInfo(format, formatArgs);
		}
		public static string GetConnectionString(string databaseName, string databaseDirectory)
		{
			SqlConnectionStringBuilder sqlConnectionStringBuilder = new SqlConnectionStringBuilder
			{
				DataSource = "(LocalDB)\\MSSQLLocalDB",
				IntegratedSecurity = true,
				MultipleActiveResultSets = true
			};
			// AttachDBFilename is set only when both a name and a directory are given: ("Jobs",
			// C:\Data) attaches C:\Data\Jobs.mdf. A directory without a name is ignored.
			if (databaseName != null)
			{
				sqlConnectionStringBuilder.InitialCatalog = databaseName;
				if (databaseDirectory != null)
				{
					sqlConnectionStringBuilder.AttachDBFilename = Path.Combine(databaseDirectory, databaseName + ".mdf");
				}
			}
			return sqlConnectionStringBuilder.ConnectionString;
		}
		private static string EscapeSqlIdentifier(string identifier)
		{
			// Doubling ] lets a name like a]b sit inside brackets as [a]]b]; null becomes an empty
			// name.
			return (identifier ?? string.Empty).Replace("]", "]]");
		}
		private static string EscapeSqlLiteral(string literal)
		{
			// Doubling ' lets text like it's sit inside single quotes as 'it''s'.
			return (literal ?? string.Empty).Replace("'", "''");
		}
		private static int SetSqlServerTimeout(DbConnection dbConnection, int value)
		{
			// Clamps into 5..65535, so 2 becomes 5 and 70000 becomes 65535; the clamped value is
			// both sent and returned.
			int clampedTimeout = Math.Min(Math.Max(_SqlServerTimeoutMin, value), _SqlServerTimeoutMax);
			using (DbCommand dbCommand = dbConnection.CreateCommand())
			{
				// 'user instance timeout' is an advanced option, so advanced options are enabled
				// first, and each change is applied with RECONFIGURE.
				dbCommand.CommandText = "sp_configure 'show advanced options', 1; RECONFIGURE";
				dbCommand.ExecuteNonQuery();
			}
			using (DbCommand dbCommand2 = dbConnection.CreateCommand())
			{
				dbCommand2.CommandText = "sp_configure 'user instance timeout', " + clampedTimeout + "; RECONFIGURE";
				dbCommand2.ExecuteNonQuery();
			}
			return clampedTimeout;
		}
		private static int GetSqlServerTimeout(DbConnection dbConnection)
		{
			// Stays -1 when any step throws; the exception is traced and not rethrown.
			int timeout = -1;
			DbDataReader dbDataReader = null;
			try
			{
				using (DbCommand dbCommand = dbConnection.CreateCommand())
				{
					dbCommand.CommandText = "sp_configure 'show advanced options', 1; RECONFIGURE";
					dbCommand.ExecuteNonQuery();
				}
				using (DbCommand dbCommand2 = dbConnection.CreateCommand())
				{
					dbCommand2.CommandText = "sp_configure 'user instance timeout'";
					dbDataReader = dbCommand2.ExecuteReader();
				}
				dbDataReader.Read();
				// sp_configure with only an option name returns one row, whose run_value column
				// holds the value currently in effect.
				timeout = (int)dbDataReader["run_value"];
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
			finally
			{
				if (dbDataReader != null)
				{
					dbDataReader.Close();
				}
			}
			return timeout;
		}
		/// <summary>
		/// Appends each non-empty line on a new line, prefixed with '!' for stderr or a space for
		/// stdout and then three spaces: stderr text x becomes '!   x'. The lock is needed because
		/// the two events can fire on different threads. Once an stderr line arrives, the error
		/// flag stays true.
		/// </summary>
		private static void HandleProcessDataReceived(bool isError, DataReceivedEventArgs e)
		{
			if (e == null)
			{
				return;
			}
			if (LantavoDatabaseManagementHelperSQLServer._processOutput != null && !string.IsNullOrEmpty(e.Data))
			{
				lock (LantavoDatabaseManagementHelperSQLServer._processOutput)
				{
					LantavoDatabaseManagementHelperSQLServer._processOutput.AppendLine();
					LantavoDatabaseManagementHelperSQLServer._processOutput.Append(isError ? "!" : " ");
					LantavoDatabaseManagementHelperSQLServer._processOutput.Append("   ");
					LantavoDatabaseManagementHelperSQLServer._processOutput.Append(e.Data);
					bool? processOutputContainsError = LantavoDatabaseManagementHelperSQLServer._processOutputContainsError;
					LantavoDatabaseManagementHelperSQLServer._processOutputContainsError = (isError ? new bool?(true) : processOutputContainsError);
				}
			}
		}
		private static void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
		{
			LantavoDatabaseManagementHelperSQLServer.HandleProcessDataReceived(true, e);
		}
		private static void Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
		{
			LantavoDatabaseManagementHelperSQLServer.HandleProcessDataReceived(false, e);
		}
	}
}

/*
 * Sets up and maintains the server's accounting and job databases, either SQLite files or SQL
 * Server databases. Initialize must run first, because UsesSQLite, set there once, decides which
 * helper class each Initialize…Database method builds. InitializeDatabase then opens a connection
 * through OpenServerConnection, creates a missing database from its script, and applies pending
 * migration scripts one GO-separated batch at a time. The two nullable flags are shared by every
 * connection attempt and track whether the database server has been started, restarted and
 * initialized. The remaining methods build LINQ predicates over job items to reset stale statuses
 * and targets, or to fill the pending, history and stored job queues.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Persistence
{
   public static class LantavoDatabaseManagement
   {
      #region Private properties and variables

      /// <summary>
      /// Server-start state shared by all calls: null until the first OpenServerConnection starts
      /// the server; true after that first open fails, so the next failure restarts it with renew;
      /// false after any successful open or after the restart, so later failures never restart it
      /// again.
      /// </summary>
      private static Boolean? _renewSqlServer;
      /// <summary>
      /// True while InitializeDatabaseServer is still owed after a start or restart; it is run and
      /// cleared after the next successful open.
      /// </summary>
      private static Boolean? _initializeSqlServer;

      #endregion

      #region Public properties

      /// <summary>
      /// Initialize treats the value Unknown as "not yet initialized".
      /// </summary>
      public static LantavoServerType ServerType { get; private set; }

      /// <summary>
      /// True when the databases are SQLite files: on offline server types, and on online ones when no SQL Server
      /// is configured (the app setting "DataSource" is empty or missing). Set by <see cref="Initialize"/>.
      /// </summary>
      public static Boolean UsesSQLite { get; private set; }

      #endregion

      #region Public methods

      /// <summary>
      /// Calling again with the same type does nothing, so repeated calls are harmless; a different
      /// type after the first one throws, and Unknown is always rejected.
      /// </summary>
      public static void Initialize(LantavoServerType serverType)
      {
         if (serverType == LantavoServerType.Unknown)
         {
            throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("Unsupported {0} value: {1}.", typeof(LantavoServerType).Name, serverType), "serverType");
         }

         if (ServerType == serverType)
         {
            return;
         }
         
         if (ServerType != LantavoServerType.Unknown)
         {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{1} is already initialized with another {0}.", typeof(LantavoServerType).Name, typeof(LantavoDatabaseManagement).Name));
         }

         ServerType = serverType;
         // The "DataSource" setting is read with an empty default, so a missing setting counts
         // like an empty one and selects SQLite even for online server types.
         UsesSQLite = LantavoNewToolsPortable.IsOffline(serverType) || String.IsNullOrEmpty(LantavoNewTools.ReadNonEnumValue(new AppSettingsReader(), "DataSource", String.Empty));
      }

      [LantavoTraceEntryExit]
      public static Boolean InitializeAccountingDatabase(String databaseName, String databaseDirectory)
      {
         // The cast to the base type gives both branches of the conditional a common type.
         var databaseManagementHelper = UsesSQLite
            ? new LantavoAccountingManagementHelperSQLite(databaseName, databaseDirectory) as LantavoDatabaseManagementHelper
            : new LantavoAccountingManagementHelperSQLServer(databaseName, databaseDirectory);
         // Returns false only when the database is still missing, for example when the helper has
         // no creation script.
         return InitializeDatabase(databaseManagementHelper);
      }

      [LantavoTraceEntryExit]
      public static Boolean InitializeJobDatabase(String databaseName, String databaseDirectory, out Int64 maxId)
      {
         var databaseManagementHelper = UsesSQLite
            ? new LantavoJobDefinitionManagementHelperSQLite(databaseName, databaseDirectory) as LantavoDatabaseManagementHelper
            : new LantavoJobDefinitionManagementHelperSQLServer(databaseName, databaseDirectory);
         var databaseInitialized = InitializeDatabase(databaseManagementHelper);
         // The storage layer is told the outcome before any max-Id query runs against the
         // database.
         LantavoJobStorage.DatabaseInitialized = databaseInitialized;
         LantavoJobDefinitionContext.TraceStaticProperties();
         // -1 signals "no database"; otherwise the value comes from DetectMaxId and is never
         // negative.
         maxId = databaseInitialized ? DetectMaxIdForJobDatabase(databaseManagementHelper) : -1L;

         return databaseInitialized;
      }

      [LantavoTraceEntryExit]
      public static void CleanJobDatabase(Int64? hostPrinterId)
      {
         // Matches visible items that are neither scan orders nor templates and have at least one
         // job object or scan setting with a status bit other than CompletedPrintOut. A status of
         // None or of CompletedPrintOut alone does not match.
         Expression<Func<LantavoJobItem, Boolean>> predicateForAffectedJobItems1 = ji =>
            (((ji.JobType & (LantavoJobTypes.ScanOrder | LantavoJobTypes.Template)) == LantavoJobTypes.None)) &&
            (ji.IsVisible) &&
            (ji.JobFiles.SelectMany(jf => jf.JobPages.SelectMany(jp => jp.JobAreas.SelectMany(ja => ja.JobPanels.SelectMany(jpa => jpa.JobObjects.Where(jo => (jo.Status & ~LantavoProcessingStatuses.CompletedPrintOut) > LantavoProcessingStatuses.None))))).Any() ||
             ji.JobFiles.Where(jf => (jf.ScanSetting.ScanStatus & ~LantavoProcessingStatuses.CompletedPrintOut) > LantavoProcessingStatuses.None).Any());
         var jobItems1 = LantavoJobStorage.RetrieveJobItems(null, predicateForAffectedJobItems1);

         Int32 awaitingPrintOutKept;
         Int32 printOutReset;
         Int32 intermediateStatusesReset;
         Int32 awaitingPrintOutKeptTotal = 0;
         Int32 intermediateStatusesResetTotal = 0;
         Int32 printOutResetTotal = 0;
         Int32 jobItemsRetrieved = 0;
         Int32 jobItemsStored = 0;
         foreach (var jobItem in jobItems1)
         {
            // Counted before the two SetStatuses calls, so it reflects the objects' status before
            // this item is changed.
            awaitingPrintOutKept = jobItem.AllJobObjects()
               .Count(jo => jo.Status.HasOnly(LantavoProcessingStatuses.AwaitingPrintOut));

            // Runs before the next call, so objects whose status is only SentToPrinter are already
            // PrintOut when the second predicate is evaluated.
            printOutReset = jobItem.SetStatuses(
               LantavoProcessingStatuses.PrintOut,
               status => status.HasOnly(LantavoProcessingStatuses.SentToPrinter));

            // Every status for which HasOnly(EVADABLE_AWAIT_SCAN_SCANNER) is false is set to
            // AwaitingPrintOut; the returned count is added to the "intermediate" total.
            intermediateStatusesReset = jobItem.SetStatuses(
               LantavoProcessingStatuses.AwaitingPrintOut,
               status => !status.HasOnly(LantavoUtilities.EVADABLE_AWAIT_SCAN_SCANNER));

            // Items whose statuses changed in neither call are not written back.
            if (printOutReset + intermediateStatusesReset > 0)
            {
               LantavoJobStorage.StoreJobItemEvadingCache(jobItem);
               jobItemsStored++;
            }

            jobItemsRetrieved++;

            awaitingPrintOutKeptTotal += awaitingPrintOutKept;
            intermediateStatusesResetTotal += intermediateStatusesReset;
            printOutResetTotal += printOutReset;
         }

         if (awaitingPrintOutKeptTotal > 0)
         {
            LantavoTracer.TraceWarning("{0} JobObjects have status '{1}' now and had the same status before.", awaitingPrintOutKeptTotal, LantavoProcessingStatuses.AwaitingPrintOut);
         }

         if (intermediateStatusesResetTotal > 0)
         {
            LantavoTracer.TraceWarning("{0} JobObjects have status '{1}' now and had an intermediate status before.", intermediateStatusesResetTotal, LantavoProcessingStatuses.AwaitingPrintOut);
         }

         if (printOutResetTotal > 0)
         {
            LantavoTracer.TraceWarning("{0} JobObjects have status '{1}' now and had status '{2}' before.", printOutResetTotal, LantavoProcessingStatuses.PrintOut, LantavoProcessingStatuses.SentToPrinter);
         }

         LantavoTracer.TraceInfo("Status clean-up: Stored {0} of {1} retrieved JobItems.", jobItemsStored, jobItemsRetrieved);

         // Without a host printer id, only the status pass runs and a warning is traced.
         if (hostPrinterId.HasValue)
         {
            // Unlike the status pass, this predicate also admits scan orders, excluding only
            // templates. An item matches if any job area has a TargetId or a UsedTargetId that
            // differs from the host printer.
            Expression<Func<LantavoJobItem, Boolean>> predicateForAffectedJobItems2 = ji =>
               ((ji.JobType & LantavoJobTypes.Template) == LantavoJobTypes.None) &&
               (ji.IsVisible) &&
               ji.JobFiles.SelectMany(jf => jf.JobPages.SelectMany(jp => jp.JobAreas.Where(ja => ja.TargetId != hostPrinterId.Value || ja.UsedTargetId != hostPrinterId.Value))).Any();
            var jobItems2 = LantavoJobStorage.RetrieveJobItems(null, predicateForAffectedJobItems2);

            // Both dictionaries map each replaced id to the number of job areas that had it,
            // across all items. For example, areas with TargetId 5, 5 and 7 give {5: 2, 7: 1}.
            var replacedTargetIds = new Dictionary<Int64, Int32>();
            var replacedUsedTargetIds = new Dictionary<Int64, Int32>();
            Int32 targetIdsChanged;
            Int32 usedTargetIdsChanged;
            Int32 targetJobItemsRetrieved = 0;
            Int32 targetJobItemsStored = 0;
            foreach (var jobItem in jobItems2)
            {
               targetIdsChanged = 0;
               usedTargetIdsChanged = 0;

               foreach (var jobArea in jobItem.AllJobAreas())
               {
                  if (jobArea.TargetId != hostPrinterId.Value)
                  {
                     Int32 count;
                     // TryGetValue leaves count at 0 for an id not yet seen, so its first
                     // occurrence stores 1.
                     replacedTargetIds.TryGetValue(jobArea.TargetId, out count);
                     replacedTargetIds[jobArea.TargetId] = count + 1;
                     jobArea.TargetId = hostPrinterId.Value;
                     targetIdsChanged++;
                  }

                  if (jobArea.UsedTargetId != hostPrinterId.Value)
                  {
                     Int32 count;
                     replacedUsedTargetIds.TryGetValue(jobArea.UsedTargetId, out count);
                     replacedUsedTargetIds[jobArea.UsedTargetId] = count + 1;
                     jobArea.UsedTargetId = hostPrinterId.Value;
                     usedTargetIdsChanged++;
                  }
               }

               // The per-item counters are reset for each item, so only items with an actual
               // change are stored.
               if (targetIdsChanged > 0 || usedTargetIdsChanged > 0)
               {
                  LantavoJobStorage.StoreJobItemEvadingCache(jobItem);
                  targetJobItemsStored++;
               }

               targetJobItemsRetrieved++;
            }

            // One warning is traced per distinct old id, with the number of areas that had it.
            foreach (var replacedTargetId in replacedTargetIds)
            {
               LantavoTracer.TraceWarning("{0} JobAreas have TargetId '{1}' now and had TargetId '{2}' before.", replacedTargetId.Value, hostPrinterId.Value, replacedTargetId.Key);
            }

            foreach (var replacedUsedTargetId in replacedUsedTargetIds)
            {
               LantavoTracer.TraceWarning("{0} JobAreas have UsedTargetId '{1}' now and had UsedTargetId '{2}' before.", replacedUsedTargetId.Value, hostPrinterId.Value, replacedUsedTargetId.Key);
            }

            LantavoTracer.TraceInfo("Target clean-up: Stored {0} of {1} retrieved JobItems.", targetJobItemsStored, targetJobItemsRetrieved);
         }
         else
         {
            LantavoTracer.TraceWarning("Target clean-up: No HostPrinter ID given.");
         }
      }

      [LantavoTraceEntryExit]
      public static List<LantavoJobItem> FetchJobItemsForPendingQueue()
      {
         // Pending items are visible, neither scan order nor template, and have any job object or
         // scan setting with a status bit outside DisplayInJobQueueNot.
         Expression<Func<LantavoJobItem, Boolean>> predicateForPendingQueue1 = ji =>
            ((ji.JobType & (LantavoJobTypes.ScanOrder | LantavoJobTypes.Template)) == LantavoJobTypes.None) &&
            (ji.IsVisible) &&
            (ji.JobFiles.SelectMany(jf => jf.JobPages.SelectMany(jp => jp.JobAreas.SelectMany(ja => ja.JobPanels.SelectMany(jpa => jpa.JobObjects.Where(jo => (jo.Status & ~LantavoProcessingStatuses.DisplayInJobQueueNot) > LantavoProcessingStatuses.None))))).Any() ||
             ji.JobFiles.Where(jf => (jf.ScanSetting.ScanStatus & ~LantavoProcessingStatuses.DisplayInJobQueueNot) > LantavoProcessingStatuses.None).Any()
            );

         return LantavoJobStorage.RetrieveJobItemsForJobQueue(false, predicateForPendingQueue1).ToList();
      }

      [LantavoTraceEntryExit]
      public static List<LantavoJobItem> FetchJobItemsForHistoryQueue()
      {
         // The history predicate joins its two tests with && and checks the complement: at least
         // one object whose status has no bit outside DisplayInJobQueueNot, and at least one file
         // with no scan setting or with such a scan status. Both queues test with Any, so an item
         // holding both kinds of objects can match the pending and the history predicate.
         Expression<Func<LantavoJobItem, Boolean>> predicateForHistoryQueue1 = ji =>
            ((ji.JobType & (LantavoJobTypes.ScanOrder | LantavoJobTypes.Template)) == LantavoJobTypes.None) &&
            (ji.IsVisible) &&
            (ji.JobFiles.SelectMany(jf => jf.JobPages.SelectMany(jp => jp.JobAreas.SelectMany(ja => ja.JobPanels.SelectMany(jpa => jpa.JobObjects.Where(jo => (jo.Status & ~LantavoProcessingStatuses.DisplayInJobQueueNot) == LantavoProcessingStatuses.None))))).Any() &&
             ji.JobFiles.Where(jf => jf.ScanSetting == null || (jf.ScanSetting.ScanStatus & ~LantavoProcessingStatuses.DisplayInJobQueueNot) == LantavoProcessingStatuses.None).Any());

         return LantavoJobStorage.RetrieveJobItemsForJobQueue(false, predicateForHistoryQueue1).ToList();
      }

      [LantavoTraceEntryExit]
      public static List<LantavoJobItem> FetchJobItemsForStoredQueue()
      {
         // The stored queue takes every visible item with the ScanOrder bit, whatever its other
         // job-type bits.
         Expression<Func<LantavoJobItem, Boolean>> predicateForStoredQueue1 = ji =>
            ((ji.JobType & LantavoJobTypes.ScanOrder) != LantavoJobTypes.None) &&
            (ji.IsVisible);

         return LantavoJobStorage.RetrieveJobItemsForJobQueue(false, predicateForStoredQueue1).ToList();
      }

      #endregion

      #region Private methods

      /// <summary>
      /// The file check comes first because the helper compares it with what the server reports. A
      /// registered database without a file is dropped and recreated. Migrations run only for an
      /// existing database whose helper lists migration scripts.
      /// </summary>
      private static Boolean InitializeDatabase(LantavoDatabaseManagementHelper databaseManagementHelper)
      {
         var databaseFileExistsInitially = File.Exists(databaseManagementHelper.DatabaseFilePath);
         if (!databaseFileExistsInitially)
         {
            // Lets the helper clear leftovers before the connection is opened.
            databaseManagementHelper.CleanupOnMissingDatabaseFile();
         }

         Boolean dbExists;
         using (var dbConnection = databaseManagementHelper.CreateConnection())
         {
            dbConnection.OpenServerConnection(databaseManagementHelper);

            dbExists = CheckDatabaseExistence(dbConnection, databaseManagementHelper, databaseFileExistsInitially);

            // A helper without a creation script cannot create the database, so the method then
            // returns false.
            if (!dbExists && databaseManagementHelper.DatabaseScriptFileName != null)
            {
               CreateDatabase(dbConnection, databaseManagementHelper, databaseFileExistsInitially);
               dbExists = true;
            }

            if (dbExists && databaseManagementHelper.MigrationScriptFileNames != null)
            {
               // Selects the database on the connection before the migration queries, which run
               // unqualified.
               databaseManagementHelper.UseDatabase(dbConnection);

               MigrateDatabaseIfNecessary(dbConnection, databaseManagementHelper);
            }
         }

         return dbExists;
      }

      /// <summary>
      /// Starts the database server on the very first call only. Open failures always propagate;
      /// the only retry is the one restart on the second failure, described at _renewSqlServer.
      /// After a start or restart, InitializeDatabaseServer runs once on the first connection that
      /// opens.
      /// </summary>
      private static void OpenServerConnection(this DbConnection dbConnection, LantavoDatabaseManagementHelper databaseManagementHelper)
      {
         if (!_renewSqlServer.HasValue)
         {
            databaseManagementHelper.StartDatabaseServer(renew: false);

            _initializeSqlServer = true;
         }

         try
         {
            dbConnection.Open();
         }
         catch (Exception ex)
         {
            LantavoTracer.TraceExceptionMessageAndType(ex, "thrown by DbConnection.Open");
            if (!_renewSqlServer.HasValue)
            {
               _renewSqlServer = true;
            }
            else if (_renewSqlServer.Value)
            {
               databaseManagementHelper.StartDatabaseServer(renew: true);

               _initializeSqlServer = true;
               _renewSqlServer = false;
            }

            // Rethrown after the flag update, so the caller sees every failure and any retry
            // happens on a later call.
            throw;
         }

         _renewSqlServer = false;

         // _initializeSqlServer is set together with the first start, so it has a value whenever
         // this point is reached.
         if (!_initializeSqlServer.HasValue)
         {
            LantavoTracer.TraceThisCannotHappen("InitializeDatabaseServer-Flag has not been set.");

            return;
         }

         if (_initializeSqlServer.Value)
         {
            databaseManagementHelper.InitializeDatabaseServer(dbConnection);

            _initializeSqlServer = false;
         }
      }

      /// <summary>
      /// Uses a plain Open because InitializeDatabase has already run OpenServerConnection for this
      /// helper. The migration table and LantavoJobTemplates are left out of the search.
      /// </summary>
      private static Int64 DetectMaxIdForJobDatabase(LantavoDatabaseManagementHelper databaseManagementHelper)
      {
         using (var dbConnection = databaseManagementHelper.CreateConnection())
         {
            dbConnection.Open();

            return DetectMaxId(dbConnection, databaseManagementHelper, databaseManagementHelper.MigrationTableName, "LantavoJobTemplates");
         }
      }

      /// <summary>
      /// Returns the largest Id over all tables not in skippedTableNames. Failures for one table
      /// are traced and skipped; a failure listing the tables is traced and ends the search. For
      /// example, tables with maxima 12, empty and 40 give 40, and only empty tables give 0.
      /// </summary>
      private static Int64 DetectMaxId(DbConnection dbConnection, LantavoDatabaseManagementHelper databaseManagementHelper, params String[] skippedTableNames)
      {
         var maxId = -1L;

         try
         {
            String[] tableNames;
            using (var dbCommand = dbConnection.CreateCommand())
            {
               dbCommand.CommandText = databaseManagementHelper.CommandTextForSelectTableNames();

               using (var dataReader = dbCommand.ExecuteReader())
               {
                  // Column 0 of each row is the table name; values that are not strings are
                  // dropped.
                  tableNames = dataReader.OfType<IDataRecord>().Select(r => r[0] as String).Where(n => n != null).ToArray();
               }
            }

            foreach (var tableName in tableNames)
            {
               try
               {
                  // Ordinal comparison, so skipping is case-sensitive.
                  if (skippedTableNames.Any(skipped => tableName.Equals(skipped, StringComparison.Ordinal)))
                  {
                     LantavoTracer.TraceDebug("{0} was skipped while querying for max Id.", tableName);

                     continue;
                  }

                  using (var dbCommand = dbConnection.CreateCommand())
                  {
                     dbCommand.CommandText = databaseManagementHelper.CommandTextForSelectMax("Id", tableName);

                     // An empty table returns DBNull, whose string is empty. A query failure or a
                     // null result throws, and the catch below handles it.
                     var maxIdString = dbCommand.ExecuteScalar().ToString();
                     if (String.IsNullOrEmpty(maxIdString))
                     {
                        // An empty table lifts the result from -1 to 0, so the time-based fallback
                        // below is used only when no table could be read.
                        maxId = Math.Max(maxId, 0L);

                        LantavoTracer.TraceDebug("{0} returned no max Id. Max Id stayed {1}.", tableName, maxId);

                        continue;
                     }

                     Int64 maxIdOfTable;
                     if (!Int64.TryParse(maxIdString, out maxIdOfTable))
                     {
                        LantavoTracer.TraceWarning("{0} returned max Id '{2}' which cannot be converted to Int64. Max Id stayed {1}.", tableName, maxId, maxIdString);

                        continue;
                     }

                     maxId = Math.Max(maxId, maxIdOfTable);

                     // Equal values are reported as "became".
                     LantavoTracer.TraceDebug("{0} returned max Id {2}. Max Id {3} {1}.", tableName, maxId, maxIdOfTable, maxId > maxIdOfTable ? "stayed" : "became");
                  }
               }
               catch (Exception ex)
               {
                  LantavoTracer.TraceException(ex, "while querying {0} for max Id. Max Id stayed {1}.", tableName, maxId);
               }
            }
         }
         catch (Exception ex)
         {
            LantavoTracer.TraceException(ex);
         }

         if (maxId < 0L)
         {
            // Fallback used when no table gave a value: DateTime.Ticks counts 100-nanosecond
            // units, so dividing by 100000 yields a number that rises by one every 10
            // milliseconds.
            maxId = DateTime.Now.Ticks / 100000;
         }

         return maxId;
      }

      /// <summary>
      /// Combines the helper's answer with the file check. Exists with file means yes; missing
      /// means no; exists without file drops the database and reports no, so that
      /// InitializeDatabase recreates it.
      /// </summary>
      private static Boolean CheckDatabaseExistence(DbConnection dbConnection, LantavoDatabaseManagementHelper databaseManagementHelper, Boolean databaseFileExistsInitially)
      {
         var databaseExists = databaseManagementHelper.DatabaseExists(dbConnection, databaseFileExistsInitially);

         if (!databaseExists)
         {
            LantavoTracer.TraceWarning("Database '{0}' does not exist, database file {1}.", databaseManagementHelper.DatabaseName, (databaseFileExistsInitially ? "exists" : "does not exist"));
         }
         else if (databaseFileExistsInitially)
         {
            LantavoTracer.TraceInfo("Database '{0}' exists, database file exists.", databaseManagementHelper.DatabaseName);
         }
         else
         {
            LantavoTracer.TraceError("Database '{0}' exists, but database file does not exist.", databaseManagementHelper.DatabaseName);

            databaseManagementHelper.DropDatabase(dbConnection);

            databaseExists = false;
         }

         return databaseExists;
      }

      /// <summary>
      /// The creation script is required only when there is no database file. With an existing
      /// file, only the create command runs and no script is executed; migrations then bring it up
      /// to date.
      /// </summary>
      private static void CreateDatabase(DbConnection dbConnection, LantavoDatabaseManagementHelper databaseManagementHelper, Boolean databaseFileExistsInitially)
      {
         var databaseScriptFilePath = Path.Combine(databaseManagementHelper.DatabaseScriptFileDirectory, databaseManagementHelper.DatabaseScriptFileName);

         if (!databaseFileExistsInitially && !File.Exists(databaseScriptFilePath))
         {
            var message = LantavoNewToolsPortable.ExceptionFormat("SQL script file not found: {0}", databaseScriptFilePath);
            LantavoTracer.TraceError(message);

            throw new FileNotFoundException(message, databaseScriptFilePath);
         }

         LantavoTracer.TraceInfo("Creating database '{0}' {1} existing database file.", databaseManagementHelper.DatabaseName, (databaseFileExistsInitially ? "with" : "without"));

         using (var dbCommand = dbConnection.CreateCommand())
         {
            dbCommand.CommandText = databaseManagementHelper.CommandTextForCreateDatabase(databaseFileExistsInitially);

            dbCommand.ExecuteNonQuery();
         }

         if (!databaseFileExistsInitially)
         {
            LantavoTracer.TraceInfo("Initializing database '{0}'.", databaseManagementHelper.DatabaseName);

            LantavoTracer.TraceInfo("Executing SQL file for database '{0}': {1}", databaseManagementHelper.DatabaseName, databaseScriptFilePath);

            ExecuteSqlScriptFile(dbConnection, databaseScriptFilePath);

            // A database freshly built from the script is recorded at migration number Count, so
            // MigrateDatabaseIfNecessary finds nothing to apply.
            if (databaseManagementHelper.MigrationScriptFileNames != null)
            {
               CreateMigrationTable(dbConnection, databaseManagementHelper);

               InsertMigrationInfo(dbConnection, databaseManagementHelper, databaseManagementHelper.MigrationScriptFileNames.Count, false);
            }
         }
      }

      private static void CreateMigrationTable(DbConnection dbConnection, LantavoDatabaseManagementHelper databaseManagementHelper)
      {
         LantavoTracer.TraceInfo("Creating migration table within database '{0}'.", databaseManagementHelper.DatabaseName);

         using (var dbCommand = dbConnection.CreateCommand())
         {
            dbCommand.CommandText = databaseManagementHelper.CommandTextForCreateMigrationTable();

            dbCommand.ExecuteNonQuery();
         }
      }

      /// <summary>
      /// omitAssembly is true only for numbers detected in a database that had no migration table;
      /// the trace then shows "none" for the assembly version.
      /// </summary>
      private static void InsertMigrationInfo(DbConnection dbConnection, LantavoDatabaseManagementHelper databaseManagementHelper, Int32 migrationNumber, Boolean omitAssembly)
      {
         LantavoTracer.TraceInfo("Inserting migration number {1} for database '{0}'. Assembly version: '{2}'.", databaseManagementHelper.DatabaseName, migrationNumber, omitAssembly ? "none" : databaseManagementHelper.AssemblyVersion);

         using (var dbCommand = dbConnection.CreateCommand())
         {
            dbCommand.CommandText = databaseManagementHelper.CommandTextForInsertIntoMigrationTable(migrationNumber, omitAssembly);

            dbCommand.ExecuteNonQuery();
         }
      }

      /// <summary>
      /// A migration number N means the first N scripts have been applied, so the next script has
      /// index N. For example, with five scripts and number 3, files [3] and [4] run, and the
      /// numbers 4 and 5 are inserted.
      /// </summary>
      private static void MigrateDatabaseIfNecessary(DbConnection dbConnection, LantavoDatabaseManagementHelper databaseManagementHelper)
      {
         Int32 migrationNumber;
         if (databaseManagementHelper.TableExists(dbConnection, databaseManagementHelper.MigrationTableName))
         {
            using (var dbCommand = dbConnection.CreateCommand())
            {
               dbCommand.CommandText = databaseManagementHelper.CommandTextForSelectMax("MigrationNumber", databaseManagementHelper.MigrationTableName);

               migrationNumber = Convert.ToInt32(dbCommand.ExecuteScalar());
            }
         }
         else
         {
            // Databases without a migration table get their number detected by the helper, and the
            // table is created with that number before any script runs.
            migrationNumber = databaseManagementHelper.DetectMigrationNumber(dbConnection);

            CreateMigrationTable(dbConnection, databaseManagementHelper);

            InsertMigrationInfo(dbConnection, databaseManagementHelper, migrationNumber, true);
         }

         var migrationScriptFileNames = databaseManagementHelper.MigrationScriptFileNames;
         if (migrationNumber == migrationScriptFileNames.Count)
         {
            LantavoTracer.TraceInfo("Database '{0}' has migration number {1}.", databaseManagementHelper.DatabaseName, migrationNumber);

            return;
         }

         // A number above the script count is only traced; nothing is rolled back.
         if (migrationNumber > migrationScriptFileNames.Count)
         {
            LantavoTracer.TraceThisCannotHappen("Database '{0}' has migration number {1} but cannot be greater than {2}.", databaseManagementHelper.DatabaseName, migrationNumber, migrationScriptFileNames.Count);

            return;
         }

         LantavoTracer.TraceInfo("Migrating database '{0}' from migration number {1} to {2}.", databaseManagementHelper.DatabaseName, migrationNumber, migrationScriptFileNames.Count);

         while (migrationNumber < migrationScriptFileNames.Count)
         {
            var migrationScriptFilePath = Path.Combine(databaseManagementHelper.MigrationScriptFileDirectory, migrationScriptFileNames[migrationNumber]);
            if (!File.Exists(migrationScriptFilePath))
            {
               var ex = LantavoNewToolsPortable.ExceptionFormat("SQL script file not found: {0}", migrationScriptFilePath);
               LantavoTracer.TraceError(ex);

               // A missing script stops the migration at the last recorded number.
               throw new FileNotFoundException(ex, migrationScriptFilePath);
            }

            try
            {
               LantavoTracer.TraceInfo("Executing SQL file for database '{0}': {1}", databaseManagementHelper.DatabaseName, migrationScriptFilePath);

               ExecuteSqlScriptFile(dbConnection, migrationScriptFilePath);
            }
            catch (Exception ex)
            {
               LantavoTracer.TraceException(ex, "while executing migration file on database '{0}': {1}", databaseManagementHelper.DatabaseName, migrationScriptFilePath);
               LantavoTracer.TraceInfo("Database '{0}' has migration number {1} now.", databaseManagementHelper.DatabaseName, migrationNumber);

               throw;
            }

            // The number is recorded after each script, so after a failure the table still holds
            // the last completed step; the exception is rethrown.
            migrationNumber++;

            InsertMigrationInfo(dbConnection, databaseManagementHelper, migrationNumber, false);
         }

         LantavoTracer.TraceInfo("Database '{0}' has migration number {1} now.", databaseManagementHelper.DatabaseName, migrationNumber);
      }

      /// <summary>
      /// Splits the file at lines that contain only GO (any case, surrounding whitespace allowed),
      /// drops empty pieces and runs each batch as its own command in file order. "A\nGO\nB\ngo\n"
      /// runs A, then B. A failing batch throws and stops the rest; batches already run are not
      /// undone here.
      /// </summary>
      private static void ExecuteSqlScriptFile(DbConnection dbConnection, String sqlScriptFilePath)
      {
         var sqlScript = File.ReadAllText(sqlScriptFilePath);

         var sqlCommands = Regex.Split(sqlScript, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)
            .Select(x => x?.TrimEnd())
            .Where(x => !String.IsNullOrEmpty(x))
            .ToList();

         foreach (var sqlCommand in sqlCommands)
         {
            using (var dbCommand = dbConnection.CreateCommand())
            {
               dbCommand.CommandText = sqlCommand;

               dbCommand.ExecuteNonQuery();
            }
         }
      }

      #endregion
   }
}

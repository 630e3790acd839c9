/*
 * Entity Framework context for the job-definition model, mapped from edmx metadata rather than
 * from code. SetConnectionString must run before the parameterless constructor or NewContext,
 * because that constructor reads the static ConnectionString. That string selects the SQLite or
 * SQL Server provider and the matching store model. Every constructor turns off proxies and lazy
 * loading. The static constructor reads the tracing path and default options from app settings and
 * empties the trace file once per process. WriteCommand formats a command event and appends it to
 * that file, and Own_CommandEvent wraps it so tracing errors never reach the caller.
 */
namespace De.Lantavo.Persistence
{
    using De.DorraRo;
    using De.DorraRo.Model;
    using EFTracingProvider;
    using System;
    using System.Configuration;
    using System.Data.Common;
    using System.Data.Entity;
    using System.Data.Entity.Core.EntityClient;
    using System.Data.Entity.Core.Objects;
    using System.Data.Entity.Infrastructure;
    using System.Data.SqlClient;
    using System.IO;
    using System.Text;

    public class LantavoJobDefinitionContext : DbContext
    {
        /// <summary>
        /// Set once by the static constructor from the value RegisterProvider returns.
        /// </summary>
        private static readonly string _EFTracingProviderInvariantName;

        /// <summary>
        /// Reads the static ConnectionString at construction, so SetConnectionString must already
        /// have set it.
        /// </summary>
        public LantavoJobDefinitionContext()
            : base(ConnectionString)
        {
            ConstructorInitialization();
        }

        /// <summary>
        /// Takes a config name or a full entity connection string, bypassing the static
        /// ConnectionString.
        /// </summary>
        public LantavoJobDefinitionContext(string nameOrConnectionString)
            : base(nameOrConnectionString)
        {
            ConstructorInitialization();
        }

        /// <summary>
        /// When contextOwnsConnection is true, disposing the context also disposes the connection.
        /// </summary>
        public LantavoJobDefinitionContext(DbConnection connection, bool contextOwnsConnection)
            : base(connection, contextOwnsConnection)
        {
            ConstructorInitialization();
        }

        /// <summary>
        /// Shared by every constructor. With proxies and lazy loading off, entities are plain
        /// objects, and navigation properties stay empty unless loaded explicitly, for example with
        /// Include.
        /// </summary>
        private void ConstructorInitialization()
        {
            Configuration.ProxyCreationEnabled = false;
            Configuration.LazyLoadingEnabled = false;
            // Cached once so callers can reach the ObjectContext API without casting each time.
            ObjectContext = ((IObjectContextAdapter)this).ObjectContext;
        }

        public ObjectContext ObjectContext { get; private set; }

        /// <summary>
        /// The sets have public setters, which DbContext fills at construction. Their mapping comes
        /// from the edmx metadata named in the connection string.
        /// </summary>
        public virtual DbSet<LantavoJobItem> LantavoJobItems { get; set; }
        public virtual DbSet<LantavoJobFile> LantavoJobFiles { get; set; }
        public virtual DbSet<LantavoJobPage> LantavoJobPages { get; set; }
        public virtual DbSet<LantavoJobArea> LantavoJobAreas { get; set; }
        public virtual DbSet<LantavoJobObject> LantavoJobObjects { get; set; }
        public virtual DbSet<LantavoJobPanel> LantavoJobPanels { get; set; }
        public virtual DbSet<LantavoColorExchange> LantavoColorExchanges { get; set; }
        public virtual DbSet<LantavoPrintQualitySetting> LantavoPrintQualitySettings { get; set; }
        public virtual DbSet<LantavoCostTrackingData> LantavoCostTrackingDatas { get; set; }
        public virtual DbSet<LantavoFileDetail> LantavoFileDetails { get; set; }
        public virtual DbSet<LantavoHpglSetting> LantavoHpglSettings { get; set; }
        public virtual DbSet<LantavoPageDetail> LantavoPageDetails { get; set; }
        public virtual DbSet<LantavoColorSpaceInfo> LantavoColorSpaceInfos { get; set; }
        public virtual DbSet<LantavoHpglPen> LantavoHpglPens { get; set; }
        public virtual DbSet<LantavoPlaneCoverage> LantavoPlaneCoverages { get; set; }
        public virtual DbSet<LantavoSetupStringKeyValue> LantavoSetupStringKeyValues { get; set; }
        public virtual DbSet<LantavoSetupStringData> LantavoSetupStringDatas { get; set; }
        public virtual DbSet<LantavoJobItemSubset> LantavoJobItemSubsets { get; set; }
        public virtual DbSet<LantavoJobFileSubset> LantavoJobFileSubsets { get; set; }
        public virtual DbSet<LantavoJobPageSubset> LantavoJobPageSubsets { get; set; }
        public virtual DbSet<LantavoJobAreaSubset> LantavoJobAreaSubsets { get; set; }
        public virtual DbSet<LantavoJobPanelSubset> LantavoJobPanelSubsets { get; set; }
        public virtual DbSet<LantavoJobObjectSubset> LantavoJobObjectSubsets { get; set; }
        public virtual DbSet<LantavoTag> LantavoTags { get; set; }
        public virtual DbSet<LantavoScanSetting> LantavoScanSettings { get; set; }
        public virtual DbSet<LantavoAccountingSetting> LantavoAccountingSettings { get; set; }
        public virtual DbSet<LantavoFilterColorExchange> LantavoFilterColorExchanges { get; set; }
        public virtual DbSet<LantavoFilterChain> LantavoFilterChains { get; set; }
        public virtual DbSet<LantavoGreyCorrection> LantavoGreyCorrections { get; set; }
        public virtual DbSet<LantavoFilterGreyCorrection> LantavoFilterGreyCorrections { get; set; }
        public virtual DbSet<LantavoFilterModifyMonochrome> LantavoFilterModifyMonochromes { get; set; }
        public virtual DbSet<LantavoFilterSnapGrey> LantavoFilterSnapGreys { get; set; }
        public virtual DbSet<LantavoFilterSnapBlackWhite> LantavoFilterSnapBlackWhites { get; set; }
        public virtual DbSet<LantavoFilterAutoThreshold> LantavoFilterAutoThresholds { get; set; }
        public virtual DbSet<LantavoFilterGammaAdjust> LantavoFilterGammaAdjusts { get; set; }
        public virtual DbSet<LantavoFilterBlackWhitePoint> LantavoFilterBlackWhitePoints { get; set; }
        public virtual DbSet<LantavoFilterSharpSmooth> LantavoFilterSharpSmooths { get; set; }
        public virtual DbSet<LantavoAccountingValue> LantavoAccountingValues { get; set; }
        public virtual DbSet<LantavoPsSetting> LantavoPsSettings { get; set; }
        public virtual DbSet<LantavoJobTemplate> LantavoJobTemplates { get; set; }
        public virtual DbSet<LantavoFont> LantavoFonts { get; set; }

        /// <summary>
        /// Get-only; Own_CommandEvent writes and calls back only while this is true.
        /// </summary>
        public bool SqlTracingEnabled { get; }
        /// <summary>
        /// Per instance; WriteCommand writes nothing while this is None.
        /// </summary>
        public LantavoSqlTracingOptions SqlTracingOptions { get; set; }
        /// <summary>
        /// Called after WriteCommand; anything it throws is caught and traced by Own_CommandEvent.
        /// </summary>
        public Action<LantavoJobDefinitionContext, CommandExecutionEventArgs> SqlTracingAction { get; set; }
        public EFTracingConnection TracingConnection { get; }

        /// <summary>
        /// Assigned only by SetConnectionString.
        /// </summary>
        public static string ConnectionString { get; private set; }

        /// <summary>
        /// Builds the entity connection string that parameterless construction depends on. When
        /// ServerType reports offline, it throws InvalidOperationException.
        /// </summary>
        public static void SetConnectionString(string databaseName, string databaseDirectory)
        {
            if (!LantavoDatabaseManagement.ServerType.IsOffline())
            {
                // The metadata resources are named after LantavoJobDefinitionModel. Renaming the
                // edmx without renaming this breaks model loading at the first query.
                // Without a configured SQL Server the job database is a SQLite file, described by
                // its own store model (LantavoJobDefinitionModel.sqlite.ssdl).
                var useSQLite = LantavoDatabaseManagement.UsesSQLite;
                ConnectionString = new EntityConnectionStringBuilder
                {
                    Metadata = LantavoNewToolsPortable.InvariantFormat("res://*/{0}.csdl|res://*/{0}{1}.ssdl|res://*/{0}.msl", "LantavoJobDefinitionModel", useSQLite ? ".sqlite" : null),
                    Provider = useSQLite ? "System.Data.SQLite" : "System.Data.SqlClient",
                    ProviderConnectionString = useSQLite ? LantavoDatabaseManagementHelperSQLite.GetConnectionString(databaseName, databaseDirectory) : LantavoDatabaseManagementHelperSQLServer.GetConnectionString(databaseName, null)
                }.ConnectionString;
                return;
            }
            // ConnectionString is still replaced here with a plain SQLite string, which carries no
            // model metadata, before the exception is thrown.
            ConnectionString = LantavoDatabaseManagementHelperSQLite.GetConnectionString(databaseName, databaseDirectory);
            var message = LantavoTracer.Format("{1}.{2} was called although server type is '{0}'.", LantavoDatabaseManagement.ServerType, nameof(LantavoJobDefinitionContext), nameof(SetConnectionString));
            LantavoTracer.TraceThisCannotHappen(message);
            throw new InvalidOperationException(message);
        }

        /// <summary>
        /// Null means file tracing is off; WriteCommand tests only for null.
        /// </summary>
        public static string SqlTracingPath { get; }
        public static LantavoSqlTracingOptions DefaultSqlTracingOptions { get; set; } = LantavoSqlTracingOptions.None;

        /// <summary>
        /// Runs once, before the first use of the type, so settings are loaded before any context
        /// exists or SetConnectionString runs.
        /// </summary>
        static LantavoJobDefinitionContext()
        {
            _EFTracingProviderInvariantName = EFTracingProviderConfiguration.RegisterProvider();
            var appSettingsReader = new AppSettingsReader();
            // The fallback is the property's current value, still null here. The options are read
            // under the key "SqlTracingOptions", not "DefaultSqlTracingOptions".
            SqlTracingPath = LantavoNewTools.ReadNonEnumValue(appSettingsReader, nameof(SqlTracingPath), SqlTracingPath);
            DefaultSqlTracingOptions = LantavoNewTools.ReadEnumValue(appSettingsReader, nameof(SqlTracingOptions), DefaultSqlTracingOptions);
            // An empty setting is normalised to null, so later code needs only a null test.
            if (string.IsNullOrEmpty(SqlTracingPath))
            {
                SqlTracingPath = null;
            }
            else
            {
                try
                {
                    // Creates or empties the file so each process starts a fresh trace. Catching
                    // here keeps a bad path from failing the type initialiser, which would make
                    // the whole type unusable.
                    File.WriteAllText(SqlTracingPath, string.Empty);
                }
                catch (Exception e)
                {
                    LantavoTracer.TraceExceptionMessageAndType(e, "{0} is cleared (was: {1}).", nameof(SqlTracingPath), SqlTracingPath);
                    // Clearing the path turns off file tracing for the rest of the process.
                    SqlTracingPath = null;
                }
            }
        }

        /// <summary>
        /// Prints "&lt;null&gt;" when no usable tracing path was configured.
        /// </summary>
        public static void TraceStaticProperties()
        {
            LantavoTracer.TraceInfo("{0}: {1}", nameof(SqlTracingPath), SqlTracingPath ?? "<null>");
            LantavoTracer.TraceInfo("{0}: {1}", nameof(DefaultSqlTracingOptions), DefaultSqlTracingOptions);
        }

        /// <summary>
        /// Chains to the parameterless constructor, so it also uses the static ConnectionString.
        /// </summary>
        public LantavoJobDefinitionContext(LantavoSqlTracingOptions sqlTracingOptions)
            : this()
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // The model must come from edmx metadata. A plain provider string with no metadata
            // reaches this method and fails, rather than building a model from the classes.
            throw new UnintentionalCodeFirstException();
        }

        public static LantavoJobDefinitionContext NewContext()
        {
            // Passing true makes a default of None produce the plain constructor.
            return NewContext(DefaultSqlTracingOptions, true);
        }

        public static LantavoJobDefinitionContext NewContext(LantavoSqlTracingOptions? sqlTracingOptions, bool handleOptionsNoneAsNull)
        {
            // '&&' binds tighter than '||'. Null, or None with the flag true, gives the plain
            // constructor. None with the flag false, or All, gives the options constructor.
            return (sqlTracingOptions == null || sqlTracingOptions == LantavoSqlTracingOptions.None && handleOptionsNoneAsNull)
                ? new LantavoJobDefinitionContext()
                : new LantavoJobDefinitionContext(sqlTracingOptions.Value);
        }

        private void Own_CommandEvent(object sender, CommandExecutionEventArgs e)
        {
            // A null event is ignored, so it never reaches WriteCommand.
            if (e == null) return;
            // Failures in writing or in the callback are traced, so they never propagate from the
            // command event.
            try
            {
                if (SqlTracingEnabled)
                {
                    WriteCommand(e);
                    SqlTracingAction?.Invoke(this, e);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }
        }

        private void WriteCommand(CommandExecutionEventArgs e)
        {
            // Both a usable path and options other than None are needed.
            if (SqlTracingPath != null && SqlTracingOptions != LantavoSqlTracingOptions.None)
            {
                var sb = new StringBuilder();
                sb.AppendLine();
                // The header reads "|  <time>   <status>:", followed by the command's trace text.
                sb.AppendFormat("|  {0}   {1}:", LantavoTracer.Format(DateTime.Now), e.Status);
                sb.AppendLine();
                sb.Append(e.ToTraceString());
                sb.AppendLine();
                if (e.Status == CommandExecutionStatus.Finished)
                {
                    // Only a SqlDataReader result gets HasRows and RecordsAffected. Any other
                    // result, such as a scalar, is printed through its ToString.
                    var sqlDataReader = e.Result as SqlDataReader;
                    if (sqlDataReader != null)
                    {
                        sb.AppendFormat("|  HasRows: {0}", sqlDataReader.HasRows);
                        sb.AppendLine();
                        sb.AppendFormat("|  RecordsAffected: {0}", sqlDataReader.RecordsAffected);
                        sb.AppendLine();
                    }
                    else
                    {
                        sb.AppendFormat("|  Result: {0}", e.Result);
                        sb.AppendLine();
                    }
                    sb.AppendFormat("|  Duration: {0}", e.Duration);
                    sb.AppendLine();
                }
                else if (e.Status == CommandExecutionStatus.Failed)
                {
                    // A result that is not an Exception prints an empty message through '?.'.
                    sb.AppendFormat("|  Exception: {0}", (e.Result as Exception)?.MessageAndType());
                    sb.AppendLine();
                }
                try
                {
                    // Appends one block per event; a failed write is traced and dropped.
                    File.AppendAllText(SqlTracingPath, sb.ToString());
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceExceptionMessageAndType(ex);
                }
            }
        }

        /// <summary>
        /// Marked Flags with None as zero, so None means no flag set.
        /// </summary>
        [Flags]
        public enum LantavoSqlTracingOptions
        {
            None = 0,
            All = 1,
        }
    }
}

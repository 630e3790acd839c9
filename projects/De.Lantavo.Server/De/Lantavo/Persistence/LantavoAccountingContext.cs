/*
 * Maps accounting items and tags, features, roles and users onto an Entity Framework 6 context
 * that runs on either SQL Server or SQLite, chosen by LantavoDatabaseManagement.UsesSQLite.
 * Callers set the shared static connection string through SetConnectionString, and each context
 * later built with the parameterless constructor reads it; on SQL Server the migrations factory
 * receives the same string. OnModelCreating picks the database initializer and declares the tables
 * and join tables when the model is built. FixMigrationIdOfInitialCreate is a separate SQL Server
 * step that rewrites the MigrationId of matching migration history rows and logs two expected SQL
 * error numbers as information rather than errors.
 */
#region Using directives >> This part cannot be changed <Directives> -----------------------------------

using System;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;

using De.DorraRo;
using De.DorraRo.Model;
#endregion Using directives <Directives> -------------------------------------------------------------
namespace De.Lantavo.Persistence
{
    /// <summary>
    /// Entity Framework reads this attribute to apply LantavoDbConfiguration as the code-based
    /// configuration for this context type.
    /// </summary>
    [DbConfigurationType(typeof(LantavoDbConfiguration))]
    public class LantavoAccountingContext : DbContext
    {
        #region local fields -------------------------------------------------------------------------
        /// <summary>
        /// Default target until SetConnectionString runs: a LocalDB instance with integrated
        /// security, multiple active result sets and an attached database file.
        /// </summary>
        private const string _DeveloperConnectionString = "data source=(LocalDB)\\MSSQLLocalDB;integrated security=True;multipleactiveresultsets=True;initial catalog=AuthorizationDb;AttachDBFilename=C:\\ProgramData\\PrintManagementService\\Database\\AuthorizationDb.mdf";
        #endregion local fields ----------------------------------------------------------------------

        #region constructors -------------------------------------------------------------------------
        /// <summary>
        /// Reads the static ConnectionString at construction time, so SetConnectionString must run
        /// before the first context is created; otherwise the context uses the developer LocalDB
        /// string.
        /// </summary>
        public LantavoAccountingContext() : this(ConnectionString) { }

        /// <summary>
        /// The argument may be a connection string name or a full connection string, as DbContext
        /// accepts either.
        /// </summary>
        public LantavoAccountingContext(string nameOrConnectionString) : base(
            nameOrConnectionString)
        {
            // With proxies and lazy loading off, entities are plain instances and navigation
            // collections such as Roles, Features and AccountingTag stay empty or null unless the
            // query loads them explicitly, for example with Include.
            Configuration.ProxyCreationEnabled = false;
            Configuration.LazyLoadingEnabled = false;
        }
        #endregion constructors ----------------------------------------------------------------------
        #region properties ---------------------------------------------------------------------------
        /// <summary>
        /// Static and shared by the whole process; only SetConnectionString changes it after the
        /// initial developer value.
        /// </summary>
        public static string ConnectionString { get; private set; } = _DeveloperConnectionString;

        public DbSet<LantavoAccountingItem> DbAccountingItems { get; set; }

        public DbSet<LantavoAccountingTag> DbAccountingTags { get; set; }

        public DbSet<LantavoFeature> DbFeatures { get; set; }

        public DbSet<LantavoRole> DbRoles { get; set; }

        public DbSet<LantavoUser> DbUsers { get; set; }
        #endregion properties ------------------------------------------------------------------------
        #region public --- ---------------------------------------------------------------------------
        /// <summary>
        /// Builds the string through the SQL Server or the SQLite helper from the same database
        /// name and directory; only the SQL Server branch also updates the migrations factory.
        /// </summary>
        public static void SetConnectionString(string databaseName, string databaseDirectory)
        {
            // The same UsesSQLite test also picks the initializer in OnModelCreating and gates
            // FixMigrationIdOfInitialCreate.
            if (!LantavoDatabaseManagement.UsesSQLite)
            {
                ConnectionString = LantavoDatabaseManagementHelperSQLServer.GetConnectionString(databaseName, databaseDirectory);
                // The migrations of the initializer make their contexts through the factory, so
                // they reach the configured database rather than the developer one.
                MigrationsContextFactory.SetConnectionString(ConnectionString);
                return;
            }
            // The SQLite branch leaves the migrations factory as it is, since no migrating
            // initializer is used with SQLite.
            ConnectionString = LantavoDatabaseManagementHelperSQLite.GetConnectionString(databaseName, databaseDirectory);
        }

        /// <summary>
        /// Repairs the SQL Server migration history of the named database; failures are caught and
        /// traced, never thrown to the caller.
        /// </summary>
        public static void FixMigrationIdOfInitialCreate(string databaseName)
        {
            // The history repair applies to SQL Server only; with SQLite nothing is touched
            // and nothing is logged.
            if (LantavoDatabaseManagement.UsesSQLite)
            {
                return;
            }
            try
            {
                // The helper is called with null name and directory, so the connection opens at
                // the server level and the target database is selected afterwards.
                using (SqlConnection connection = new SqlConnection(LantavoDatabaseManagementHelperSQLServer.GetConnectionString(null, null)))
                {
                    connection.Open();
                    // Throws a SqlException if the named database cannot be selected; the catch
                    // block below decides whether that counts as expected.
                    connection.ChangeDatabase(databaseName);
                    using (SqlCommand command = connection.CreateCommand())
                    {
                        // Only history rows whose Model column equals the given binary value get
                        // the fixed MigrationId; if no row matches, nothing changes and the count
                        // is 0.
                        command.CommandText = "UPDATE [dbo].[__MigrationHistory] SET MigrationId = '201604281415296_InitialCreate' WHERE Model = 0x1F8B0800000000000400ED5CCD6EE33610BE17E83B183AB505D64AB22DB05D38BBC83A491174932CE2EC5E035AA21DA212A54A541AF7D57AE823F5154AEA9F22298AB664E7C7B744A2BE190E3F0E87438EFFFBE7DFC9C747DF1B3DC02846013EB60EC707D608622770115E1E5B0959BC79677DFCF0FD779333D77F1C7D2BDABD65EDE897383EB6EE0909DFDB76ECDC431FC4631F395110070B327602DF066E601F1D1CFC6A1F1EDA904258146B349ADC2498201FA6FFD07FA70176604812E05D062EF4E2FC397D334B514757C08771081C786C9DC2F1CC09C75F982A31A1BA426B74E221403599416F618DC29FDF7F8DE18C44015ECE424010F06E5721A4EF17C08B61AEF7FBF0E7AEAA1F1C31D56D807140285C80D7EABA55768A76EB8C769FAC985A69D7A8EA4E78E23801330B5E5E10C835A71FFC0E57DC03FAE84B14843022AB1BB8C8412E5C6B64F3DFD9CD0FCBCF6ADF303DE85F98BC3DB2465789E781B9074B73517BCE4810C1DF20861120D0FD0208811166DFC2B41F82D4868CAA67B760A917D80E368311A5EB4942EE9970271D90197422480ADC4F0883882A758E1EA1FB19E225B92FB12FC163F184FE59174EA2643DD9C0DB82E45314871E58B17F0A6194E1D4A25A61BFD099FA15233AA54B5186A2A107E9A89F94BD3CA524B845FE1A40C021E801F40236F5101D835D0C8554F25004BC020F68998A689B53D6E8067A69ABF81E8599231C0B2EE5AEF1CD7914F8378127F33E7CD3BB599044CCCFDE06DDDADF8268C9CC51EFCCC4AE9C5E7757C8147D419E7087D3F873E0000FFD9DB2849AE2357A11130A9E43409208BE24F2ED60D42FE21B08E2182D31FBA6F48F01F522001B2FFD3BA6F045FC193910C7903A5BF80030D9B43F17F109A3B2A15D4C58CCDCF54BA2F0DE7FEE380A53C623B9BF8C55A10863E25DD5888B3DB877B260836FB06974417787D14B9A14E7288AC94EA604D88DDC6904F5F4EDE481CF7C80BCADAB0F22F72AF1E794855B1F30BC4CC072EB0376E279C15FB51D13FCB46246D874FDDCA7025EE722B44F05705AB0D551B9EEB2C5EE2E6FC12DBAD50BD98A5B7B6BB2DC9EC471E0A0540D5562F3AE6D737F86DD91614A229B00D284073571E211147AC8A1BA1E5B3F0936ED2EAFB0824A5E9A51E1C51D5ACD98E21A673368C4E27E96479F82D801AE38D6D4BC2EFF84862130622C03DE948E318900C2448C59107650083CB34E35603A063F4CCD5260F3CD290C2166F18BD97076D144C8268B6A95D21B56D5197162D708ACE5351FD2B6104B11DF724C4A776A667C9547C53C6C91C6684736EB77CDA5B46827F32F9C6A69186ED663895732B6A2B2AF9947A3BC2094153092F92FF6123E12A1DBECC31924C5E236E7A94E3D6FE52DD5BE4AE8B81A95125F0B9A3A242D66B52393A195ECD1E2E42B8C0C241B132D021B5B0542C69406426D142B186DCEBBF655C73479D3B9982F51655FA5D410BC97F99AA41090B1A4B9B2F076EB66D3C6E65D6AC4166FD8CD1F72BDC8F9D46E1CB903E4702AA5FBB0433D98921A41E51A3B38474EED7C32B4775FE20DF5366CE97811D4952EB03A86B7B373F8E2BCDE561CD84F2E411852E6D50EF0F327A359767A3F7D33333F3DF7330CDB892587E8A5B6A5241244748FDB784B45534DD35409DD6780396011F8D4F58566260EBF10A9F2FBE2F015CEADF892FD5D6C899AF71A248B84181FE540E7B4CB3E0BB7D25C528D061D30D26B16C003912477350DBCC4C7EA1050FDB510A6D5A1B4319C1AB76DD35F17D1D66E4369E9DE522B2B6DD55D12B7ADAF83732F0CF0AABD3A87563D36C1E2B6EB3C1EF7AA3BA67AD75E8757B7DA509284316DED446913BB31F5845D8830DB853D1EEF468C9D4CBAC0F7E96324F18EA98B91420CE361FA9E31C2094F1D5378F9FC66E2CE18DB12159A72557A2C9F627560A9F2E361F82970C89037CDC3734E93C6BBDDB35C723ACE2B2CBC36C12E0ECA79C8E2E913E2BA2AF83725BA78729F027560B9FCCBBD0B7ED52E38DB506E4E4BF1EC3C05EA404BF997C3D0B276225E07A93D36A0249041554F0DE2D0EAD89A0B3BABC7DDB1F283EB3A4EFEC8409FDA3934A750EDB9899D8AB365DE4EC553839DA3EAB498DB41AA1AED7792FB9DE47E27A9CE66F22B8398DCED1298D49A2B021075B4CD7298CDA9A148098B96EAB456302CF9B9604DF41A5A294F4B3B6995C39829D6CCD6AE33BEF5A47597E5BD68AB58C31511A6DC80629E7B4DEB31A07EC654CC9A6F8D66FAD11452F0CD26A5AF2853F18D94FB244F7FEB0BE9847C78D6C41A51DD1F909BE6C257941AFE983518CFFEF432B75635B804182D604C6E833F203EB68E0E0EDE356AF1D6A893B3E3D8F59E7CB11C6276D0DEDB34BCCFA6A8934B65F57E35EE0144F3F472D20F3E78FCB1EFEB6F9BA14BAEB8618AE8DC8348B8D0B6E10D36970E1DE9EB06DBBA60BA1B6C9B59537F4BCD04FF19D5710D324987E3A6A2C2E00531FF5914600DC29AFEC7535E5A3547E66BC5B0BC53564DADA36AB3624A8FF1F4ABA5F65EEA197BA9DDD4120D4219A18CA82FC2804160852220D9E09A1701F5A59D50E3D39B35F9129E9E6035153AEBF8EAFD164481FC045CDCEBD982B42523BBB96A659E476CAACCF1E99D7B2165FD2D7F4D785710D3956E83184999C0EB6A70BD090B11EB9BD07410B65C0695DE60DF550152CBB5F44DABB036AF6D925F5C1BBE8AE919172C4913F2E2FDFA2E1536C3F1ACE1BD25BA74AE71DA80678ABB3843D0ABFDECCC6C7DDA09AB64672AFC982A0653318A2F9D5B2623BD137AB59E5B6E87619A5344B12AA64BA9E170C4AA474A12453A177BAE4B29C51DAD21F8D472206C16056E9F497A47B5FBE56FD74CDAE2C267CAA42DAE7A8D23F9624B2B9493350792AF7095C4C5D5E6411D3B6787F2745F3F0F2805B29D88A686B45D74BA4F68979C3669172CAD2D95C82DD74F99C4F2A54C96B2725322259B053211D91B19BEBC3A52029E2D1E32F0EC8D0C5C5ABFA9D25C67A6661B656F4C4CC6F90F55E75A0D98F6516EC527569B5DA3BCBC604953682B9FB78AF2CA5E0A8DE515D2FABA6BC52D2BD9BA26291AD09841CE55C5ADBF01CC501439773083FC6697621F222F127A72C690D48C6B6AD03BB1A1EEDEB8BBFA1A03481C88EC9A60DF5D6F2581F66E5F3F13A1F7AE1B54DE8BD7FB686453FB357D1A5BB13B012504FB6D7D0C1D2EA629DB5CE0455084560D8D8A268D0CE92524C0A501CF4944D0023884BE76601CA7BF3EF60D780964C76973E85EE0EB848409A15D86FEDCE38A755888D6263FFD79015EE7C97598FEB4551F5DA06A22764A728D3F25C8734BBDCF25F95D05048BFDF293573696849DC02E5725D255803B02E5E62B43D65BE8871E058BAFF10CB06B0E2ADDF436E42D3639456019013FCE31AAEFE9BF947EAEFFF8E17F193AF5950F620000";
                        int affectedRows = command.ExecuteNonQuery();
                        // The affected row count is logged as information whether it is 0, 1 or
                        // more.
                        LantavoTracer.TraceInfo("The accounting database initial migration entry update returned {0} affected rows.", new object[] { affectedRows });
                    }
                }
            }
            catch (Exception e)
            {
                // Non-SQL exceptions leave sqlErrors null, so they fall through to TraceException
                // below.
                SqlException sqlException = e as SqlException;
                SqlError[] sqlErrors = sqlException != null ? sqlException.Errors.OfType<SqlError>().ToArray() : null;
                // Only the first error numbered 911 or 5120 is treated as expected; a SqlException
                // without either is traced as a plain exception.
                SqlError sqlErrorExpected = sqlErrors != null ? sqlErrors.FirstOrDefault(err => err.Number == 911 || err.Number == 5120) : null;
                if (sqlErrorExpected == null)
                {
                    LantavoTracer.TraceException(e);
                    return;
                }
                // The expected error goes to the info trace, with its message passed through
                // FlatLine; a null message is logged as null.
                LantavoTracer.TraceInfo("{0} error #{1} (expected): {2}", new object[]
                {
                    "SqlException",
                    sqlErrorExpected.Number,
                    sqlErrorExpected.Message == null ? null : LantavoNewToolsPortable.FlatLine(sqlErrorExpected.Message)
                });
                // Every other error of the same exception is logged at error level, so an expected
                // error does not hide further errors raised with it.
                foreach (SqlError sqlError in sqlErrors.Where(err => err != sqlErrorExpected))
                {
                    LantavoTracer.TraceError("{0} error #{1}: {2}", new object[]
                    {
                        "SqlException",
                        sqlError.Number,
                        sqlError.Message == null ? null : LantavoNewToolsPortable.FlatLine(sqlError.Message)
                    });
                }
            }
        }
        #endregion public ----------------------------------------------------------------------------
        #region protected ----------------------------------------------------------------------------
        /// <summary>
        /// Entity Framework runs this when it builds the model for this context type, before the
        /// first query or save.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            if (!LantavoDatabaseManagement.UsesSQLite)
            {
                // The initializer is set per context type, so this choice holds for every later
                // LantavoAccountingContext in the process. SQL Server migrates to the latest
                // version on first use; SQLite uses NullDatabaseInitializer, so the local
                // file is never created or changed by Entity Framework (its scripts do that).
                Database.SetInitializer<LantavoAccountingContext>(new MigrateDatabaseToLatestVersion<LantavoAccountingContext, Migrations.Configuration>());
            }
            else
            {
                Database.SetInitializer<LantavoAccountingContext>(new NullDatabaseInitializer<LantavoAccountingContext>());
            }
            base.OnModelCreating(modelBuilder);
            // The guard keeps the mapping calls below from running on a null builder; the
            // initializer and the base call above run either way.
            if (modelBuilder == null)
            {
                return;
            }

            // Table names are fixed here rather than derived from the class names, so the
            // migrations and the SQLite scripts must use the same names.
            modelBuilder.Entity<LantavoAccountingTag>().ToTable("AccountingTags");

            modelBuilder.Entity<LantavoAccountingItem>().ToTable("AccountingItems");
            // Password is ignored and gets no column in AccountingItems; IsActive and IsDeleted
            // are stored, as the authentication checks read them after a reload.
            modelBuilder.Entity<LantavoAccountingItem>().Ignore(x => x.Password);
            // Each item needs a tag through the AccountingTagId foreign key; WithMany has no
            // argument, so tags have no collection of their items.
            modelBuilder.Entity<LantavoAccountingItem>().HasRequired(i => i.AccountingTag).WithMany().HasForeignKey(i => i.AccountingTagId);

            modelBuilder.Entity<LantavoFeature>().ToTable("Features");

            modelBuilder.Entity<LantavoRole>().ToTable("Roles");
            // One-way many-to-many: a role with features 3 and 7 gets two RolesFeatures rows, each
            // holding that role's RoleId with FeatureId 3 or 7; features have no collection of
            // their roles.
            modelBuilder.Entity<LantavoRole>().HasMany(r => r.Features).WithMany().Map(model =>
            {
                model.ToTable("RolesFeatures");
                model.MapLeftKey("RoleId");
                model.MapRightKey("FeatureId");
            });

            modelBuilder.Entity<LantavoUser>().ToTable("Users");
            // These ignored members are never read from or written to the Users table, so their
            // values are lost on every save and load. IsActive, IsDeleted and Sid are stored.
            modelBuilder.Entity<LantavoUser>().Ignore(x => x.Password);
            modelBuilder.Entity<LantavoUser>().Ignore(x => x.DistinguishedName);
            // Same pattern for users: each user role link is one UsersRoles row of UserId and
            // RoleId, and roles have no collection of their users.
            modelBuilder.Entity<LantavoUser>().HasMany(u => u.Roles).WithMany().Map(model =>
            {
                model.ToTable("UsersRoles");
                model.MapLeftKey("UserId");
                model.MapRightKey("RoleId");
            });
        }
        #endregion protected -------------------------------------------------------------------------
    }
}

/*
 * Chooses the Entity Framework provider registrations when the configuration is constructed, based
 * on LantavoDatabaseManagement.UsesSQLite. For SQLite it registers one set of provider services
 * under two invariant names, the ADO.NET and EF6 factories, a default connection factory and a
 * type-based factory resolver. Otherwise it registers only the SQL Server provider services.
 */
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace De.Lantavo.Persistence
{
    public sealed class LantavoDbConfiguration : DbConfiguration
    {
        public LantavoDbConfiguration()
        {
            // Offline, or online without a configured SQL Server, uses embedded SQLite; otherwise
            // Entity Framework uses the SQL Server provider services.
            if (LantavoDatabaseManagement.UsesSQLite)
            {
                // One DbProviderServices instance, obtained from the EF6 SQLite factory, is shared
                // by both invariant names, so a model or connection using either name gets the
                // same services.
                var providerServices = (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices));
                SetProviderServices("System.Data.SQLite", providerServices);
                SetProviderServices("System.Data.SQLite.EF6", providerServices);
                SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
                SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
                SetDefaultConnectionFactory(new LantavoSqliteConnectionFactory());
                // The default resolution asks DbProviderFactories for a connection's factory,
                // which gives null under Mono; the factories are named here instead.
                SetProviderFactoryResolver(new LantavoDbProviderFactoryResolver());
            }
            else
            {
                SetProviderServices("System.Data.SqlClient", System.Data.Entity.SqlServer.SqlProviderServices.Instance);
            }
        }

        /// <summary>
        /// Maps a connection to its factory by runtime type, with no lookup in DbProviderFactories
        /// for the known types.
        /// </summary>
        private class LantavoDbProviderFactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                if (connection is SQLiteConnection)
                {
                    return SQLiteFactory.Instance;
                }
                if (connection is System.Data.Entity.Core.EntityClient.EntityConnection)
                {
                    return System.Data.Entity.Core.EntityClient.EntityProviderFactory.Instance;
                }
                if (connection is EFTracingProvider.EFTracingConnection)
                {
                    // A tracing wrapper is resolved through its wrapped connection, recursively,
                    // so nested wrappers end at the innermost connection's factory.
                    return ResolveProviderFactory(((EFTracingProvider.EFTracingConnection)connection).WrappedConnection);
                }
                // Connection types not listed above fall back to the standard DbProviderFactories
                // lookup.
                return DbProviderFactories.GetFactory(connection);
            }
        }

        private class LantavoSqliteConnectionFactory : IDbConnectionFactory
        {
            /// <summary>
            /// The argument is passed to SQLiteConnection as a connection string; no lookup of a
            /// connection name is done here.
            /// </summary>
            public DbConnection CreateConnection(string nameOrConnectionString)
            {
                return new SQLiteConnection(nameOrConnectionString);
            }
        }
    }
}

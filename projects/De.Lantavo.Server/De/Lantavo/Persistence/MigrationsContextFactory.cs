/*
 * Supplies Entity Framework with LantavoAccountingContext instances built from a static connection
 * string that defaults to an attached LocalDB file and can be replaced at runtime.
 */
using System.Data.Entity.Infrastructure;

namespace De.Lantavo.Persistence
{
    public class MigrationsContextFactory : IDbContextFactory<LantavoAccountingContext>
    {
        /// <summary>
        /// Static, so all factory instances share it; Create reads it on each call.
        /// </summary>
        private static string _accountingConnectionString =
            "data source=(LocalDB)\\MSSQLLocalDB;initial catalog=AuthorizationDb;integrated security=True;AttachDBFilename=" +
            "C:\\ProgramData\\PrintManagementService\\Database\\AuthorizationDb.mdf;multipleactiveresultsets=True";

        public LantavoAccountingContext Create()
        {
            return new LantavoAccountingContext(_accountingConnectionString);
        }

        /// <summary>
        /// Affects only contexts created after this call.
        /// </summary>
        public static void SetConnectionString(string connectionString)
        {
            _accountingConnectionString = connectionString;
        }
    }
}

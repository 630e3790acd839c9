using System;
using System.Data.Entity;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Persistence;
using Xunit;

namespace De.Lantavo.Tests.Persistence
{
    /// <summary>
    /// The accounting and job databases as the server keeps them without a configured SQL Server: SQLite files created
    /// and migrated by the database management, written and read back by new contexts on the same file.
    /// </summary>
    [Collection(AccountingDatabaseCollection.Name)]
    public class PersistenceTests
    {
        static PersistenceTests()
        {
            // An online server without the "DataSource" setting keeps its databases in SQLite.
            LantavoDatabaseManagement.Initialize(LantavoServerType.Online);
        }

        private static string NewDatabaseDirectory()
        {
            var directory = Path.Combine(Path.GetTempPath(), "LantavoPersistence_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            return directory;
        }

        private static void ExecuteSql(string databaseDirectory, string databaseName, string sql)
        {
            using (var connection = new SQLiteConnection(LantavoDatabaseManagementHelperSQLite.GetConnectionString(databaseName, databaseDirectory)))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        private static object QueryScalar(string databaseDirectory, string databaseName, string sql)
        {
            using (var connection = new SQLiteConnection(LantavoDatabaseManagementHelperSQLite.GetConnectionString(databaseName, databaseDirectory)))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }

        [Fact]
        public void AccountingDatabaseKeepsUsersAndItemsOverARestart()
        {
            Assert.True(LantavoDatabaseManagement.UsesSQLite);
            var directory = NewDatabaseDirectory();
            LantavoAccountingContext.SetConnectionString("Accounting", directory);
            Assert.True(LantavoDatabaseManagement.InitializeAccountingDatabase("Accounting", directory));
            using (var context = new LantavoAccountingContext())
            {
                var tag = new LantavoAccountingTag { DisplayName = "Cost centre" };
                context.DbAccountingItems.Add(new LantavoAccountingItem { DisplayName = "4711", AccountingTag = tag, IsActive = false });
                var user = new LantavoUser { DisplayName = "jdoe", Sid = "S-1-5-21-7-500", IsDeleted = true };
                user.Roles.Add(new LantavoRole { DisplayName = "Operators" });
                context.DbUsers.Add(user);
                context.SaveChanges();
            }

            // A restart: the database is initialized again and read by a new context.
            LantavoAccountingContext.SetConnectionString("Accounting", directory);
            Assert.True(LantavoDatabaseManagement.InitializeAccountingDatabase("Accounting", directory));
            using (var context = new LantavoAccountingContext())
            {
                var user = context.DbUsers.Include(x => x.Roles).Single();
                Assert.Equal("S-1-5-21-7-500", user.Sid);
                Assert.True(user.IsDeleted);
                Assert.Equal("Operators", user.Roles.Single().DisplayName);
                var item = context.DbAccountingItems.Include(x => x.AccountingTag).Single();
                Assert.False(item.IsActive);
                Assert.Equal("Cost centre", item.AccountingTag.DisplayName);
            }
        }

        [Fact]
        public void AccountingDatabaseOfAnOlderVersionIsMigrated()
        {
            var directory = NewDatabaseDirectory();
            LantavoAccountingContext.SetConnectionString("Accounting", directory);
            LantavoDatabaseManagement.InitializeAccountingDatabase("Accounting", directory);
            // The database as the first migration left it: users without their security id.
            ExecuteSql(directory, "Accounting", "ALTER TABLE [Users] DROP COLUMN [Sid]; UPDATE [__LantavoMigrationHistory] SET [MigrationNumber] = 1; INSERT INTO [Users] ([DisplayName], [AllowAuthenticateByCard], [IsActive], [IsDeleted]) VALUES ('old', 0, 1, 0)");

            Assert.True(LantavoDatabaseManagement.InitializeAccountingDatabase("Accounting", directory));

            Assert.Equal(2L, Convert.ToInt64(QueryScalar(directory, "Accounting", "SELECT MAX([MigrationNumber]) FROM [__LantavoMigrationHistory]")));
            using (var context = new LantavoAccountingContext())
            {
                var user = context.DbUsers.Single();
                Assert.Equal("old", user.DisplayName);
                user.Sid = "S-1-5-21-7-1001";
                context.SaveChanges();
            }

            using (var context = new LantavoAccountingContext())
            {
                Assert.Equal("S-1-5-21-7-1001", context.DbUsers.Single().Sid);
            }
        }

        [Fact]
        public void JobDatabaseKeepsJobsOverARestart()
        {
            var directory = NewDatabaseDirectory();
            LantavoJobDefinitionContext.SetConnectionString("Jobs", directory);
            long maxId;
            Assert.True(LantavoDatabaseManagement.InitializeJobDatabase("Jobs", directory, out maxId));
            LantavoIdGenerator.InitializeNonTemporary(maxId, 0);

            var jobItem = new LantavoJobItem { JobTitle = "Draft", JobOwner = "jdoe" };
            var jobFile = new LantavoJobFile { DisplayName = "plan.pdf", FileDetail = new LantavoFileDetail { HashCode = "0815", FileType = LantavoFileType.Pdf } };
            jobFile.FileDetail.PageDetails.Add(new LantavoPdfPageDetail { PageIndex = 0, Size = new LantavoMillimeterSize(420, 297) });
            var jobPage = new LantavoJobPage { PageIndex = 0 };
            var jobArea = new LantavoJobArea();
            jobArea.ScalingSetting.Factor = 0.5;
            jobArea.PlacementSetting.DoCropOnPrinterMargins = true;
            jobArea.PrintQualitySetting = new LantavoPrintQualitySetting { FilterChainRgb = new LantavoFilterChain() };
            jobArea.PrintQualitySetting.FilterChainRgb.GammaAdjust.Brightness = 7;
            jobFile.ScanSetting = new LantavoScanSetting();
            jobFile.ScanSetting.FileFormatOutputSetting.ImageDataFormat = LantavoImageDataOutputFormat.Jpeg;
            // The scan quality setting of the client gives a scan its own filter chains.
            jobFile.ScanSetting.FilterChainMono = new LantavoScanFilterChainMono();
            jobFile.ScanSetting.FilterChainMono.GammaAdjust.Brightness = 3;
            var jobPanel = new LantavoJobPanel();
            jobItem.JobFiles.Add(jobFile);
            jobFile.JobPages.Add(jobPage);
            jobItem.JobPages.Add(jobPage);
            jobPage.JobAreas.Add(jobArea);
            jobArea.JobPanels.Add(jobPanel);
            jobPanel.JobObjects.Add(new LantavoJobObject { Status = LantavoProcessingStatuses.Waiting });
            // The file detail is stored on its own (file pool), the job refers to it.
            LantavoJobStorage.StoreFileDetail(jobFile.FileDetail);
            LantavoJobStorage.StoreJobItemEvadingCache(jobItem);
            // A changed job is stored again over the stored one, its owned settings matched by their IDs.
            jobItem.JobTitle = "Site plan";
            LantavoJobStorage.StoreJobItemEvadingCache(jobItem);

            // A restart: the database is initialized again, and the job is read from it, not from the cache.
            LantavoJobStorage.RemoveJobItemsFromCache(null, true);
            Assert.True(LantavoDatabaseManagement.InitializeJobDatabase("Jobs", directory, out maxId));
            Assert.True(maxId >= jobItem.Id);
            var stored = LantavoJobStorage.RetrieveJobItems(null, x => x.JobOwner == "jdoe").Single();
            Assert.Equal("Site plan", stored.JobTitle);
            Assert.Equal("plan.pdf", stored.JobFiles.Single().DisplayName);
            Assert.Equal(LantavoProcessingStatuses.Waiting, stored.AllJobObjects().Single().Status);
            // The job queue load at the server's start reads the whole graph with the page details.
            var queued = LantavoDatabaseManagement.FetchJobItemsForPendingQueue().Single();
            Assert.Equal(420, queued.JobFiles.Single().FileDetail.PageDetails.Single().Size.Width);
            Assert.Equal(LantavoProcessingStatuses.Waiting, queued.AllJobObjects().Single().Status);
            // What printing and scan processing read from the stored job: scaling, placement and the output file format.
            Assert.Equal(0.5, queued.AllJobAreas().Single().ScalingSetting.Factor);
            Assert.True(queued.AllJobAreas().Single().PlacementSetting.DoCropOnPrinterMargins);
            Assert.Equal(LantavoImageDataOutputFormat.Jpeg, queued.JobFiles.Single().ScanSetting.FileFormatOutputSetting.ImageDataFormat);
            var byId = LantavoJobStorage.RetrieveJobItemById(jobItem.Id);
            Assert.Equal(jobPanel.Id, byId.AllJobPanels().Single().Id);
            // Printing and scan processing read the job with its owned settings, down to the filters of print and scan.
            Assert.Equal(7, byId.AllJobAreas().Single().PrintQualitySetting.FilterChainRgb.GammaAdjust.Brightness);
            Assert.Equal(3, Assert.IsType<LantavoScanFilterChainMono>(byId.JobFiles.Single().ScanSetting.FilterChainMono).GammaAdjust.Brightness);
        }
    }
}

using System.CodeDom.Compiler;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Configuration;
using System.Data.Entity.Migrations.Model;
using System.Data.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Migrations.Utilities;
using System.Data.Entity.Migrations.History;
using System.Resources;

namespace De.Lantavo.Persistence.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class UpdateToEF6 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(UpdateToEF6));

        string IMigrationMetadata.Id
        {
            get { return "201609091139440_UpdateToEF6"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        public override void Up()
        {
        }

        public override void Down()
        {
        }
    }

    public sealed class Configuration : DbMigrationsConfiguration<LantavoAccountingContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
        }

        protected override void Seed(LantavoAccountingContext context)
        {
            //No seeding required for Lantavo persistence;
        }
    }
}

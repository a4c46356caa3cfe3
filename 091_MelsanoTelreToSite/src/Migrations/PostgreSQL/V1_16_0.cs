/*
 * Entity Framework migration that adds a nullable, unbounded PolicyOptionsJson text column to both
 * Authentications and SignatureProcesses, and removes both columns on rollback.
 */
using System;
using System.Data.Entity.Migrations;

namespace Melsano.TelreTo.Site.Migrations.PostgreSQL
{
    public partial class V1_16_0 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Authentications", "PolicyOptionsJson", c => c.String());
            AddColumn("dbo.SignatureProcesses", "PolicyOptionsJson", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.SignatureProcesses", "PolicyOptionsJson");
            DropColumn("dbo.Authentications", "PolicyOptionsJson");
        }
    }
}

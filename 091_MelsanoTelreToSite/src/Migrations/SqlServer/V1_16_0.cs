/*
 * Adds an unbounded nullable PolicyOptionsJson text column to both Authentications and
 * SignatureProcesses; Down drops both columns and their contents.
 */
namespace Melsano.TelreTo.Site.Migrations.SQLServer
{
    using System;
    using System.Data.Entity.Migrations;
    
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

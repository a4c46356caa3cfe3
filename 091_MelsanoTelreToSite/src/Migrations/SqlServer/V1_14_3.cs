/*
 * Makes TimestampRequesters.IsAvailable non-null with a default of true and adds IsEnabled, also
 * defaulting to true; Down drops IsEnabled and sets the IsAvailable default back to false without
 * changing row values.
 */
namespace Melsano.TelreTo.Site.Migrations.SQLServer
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class V1_14_3 : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.TimestampRequesters", "IsAvailable", c => c.Boolean(nullable: false, defaultValue: true));
            // The new default only applies to later inserts, so this marks every existing row as
            // available.
            Sql("UPDATE dbo.TimestampRequesters SET IsAvailable=1");
            AddColumn("dbo.TimestampRequesters", "IsEnabled", c => c.Boolean(nullable: false, defaultValue: true));
        }
        
        public override void Down()
        {
            DropColumn("dbo.TimestampRequesters", "IsEnabled");
            AlterColumn("dbo.TimestampRequesters", "IsAvailable", c => c.Boolean(nullable: false, defaultValue: false));
        }
    }
}

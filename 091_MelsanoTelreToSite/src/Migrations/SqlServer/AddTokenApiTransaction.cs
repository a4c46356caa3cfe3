/*
 * Adds a nullable AccessTokenHash column, at most 64 characters, to ApiTransactions; Down drops it
 * and any values stored in it.
 */
namespace Melsano.TelreTo.Site.Migrations.SQLServer
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddTokenApiTransaction : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ApiTransactions", "AccessTokenHash", c => c.String(maxLength: 64));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ApiTransactions", "AccessTokenHash");
        }
    }
}

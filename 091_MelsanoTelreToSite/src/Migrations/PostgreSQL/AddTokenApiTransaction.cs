/*
 * Entity Framework migration that adds a nullable AccessTokenHash column of at most 64 characters
 * to ApiTransactions, and drops it again on rollback.
 */
using System;
using System.Data.Entity.Migrations;

namespace Melsano.TelreTo.Site.Migrations.PostgreSQL
{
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

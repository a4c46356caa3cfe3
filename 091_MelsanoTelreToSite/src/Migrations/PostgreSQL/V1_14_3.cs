/*
 * Schema migration that adds a per-user API transaction limit table and new flag and
 * client-library columns to existing tables. Up makes the changes and Down undoes them in reverse
 * order, so the schema can step back to the previous migration.
 */
namespace Melsano.TelreTo.Site.Migrations.PostgreSQL
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class V1_14_3 : DbMigration
    {
        public override void Up()
        {
            // Each limit row points to AspNetUsers three times: its owner, its creator and its
            // deleter. The composite index puts UserId first, so lookups by user, ordered or
            // filtered by creation time, can use it.
            CreateTable(
                "dbo.ApiTransactionLimits",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        DateCreatedUtc = c.DateTime(nullable: false),
                        CreatedByUserId = c.String(maxLength: 128),
                        UsageType = c.String(nullable: false, maxLength: 8, fixedLength: true),
                        Deleted = c.Boolean(nullable: false),
                        DateDeletedUtc = c.DateTime(),
                        DeletedByUserId = c.String(maxLength: 128),
                        UserId = c.String(maxLength: 128),
                        Amount = c.Int(),
                        Mode = c.Int(),
                        Period = c.Int(),
                        Description = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.AspNetUsers", t => t.CreatedByUserId)
                .ForeignKey("dbo.AspNetUsers", t => t.DeletedByUserId)
                .ForeignKey("dbo.AspNetUsers", t => t.UserId)
                .Index(t => new { t.UserId, t.DateCreatedUtc })
                .Index(t => t.CreatedByUserId)
                .Index(t => t.DeletedByUserId);
            
            AddColumn("dbo.Events", "ClientLibId", c => c.String());
            AddColumn("dbo.Events", "ClientLibVersion", c => c.String());
            // Deleted is non-nullable and sets no default here.
            AddColumn("dbo.TimestampRequesters", "Deleted", c => c.Boolean(nullable: false));
            // The true default fills rows that already exist, so the NOT NULL column can be added
            // to a table that holds data.
            AddColumn("dbo.TimestampRequesters", "IsAvailable", c => c.Boolean(nullable: false, defaultValue: true));
            AddColumn("dbo.TimestampRequesters", "IsEnabled", c => c.Boolean(nullable: false, defaultValue: true));
        }
        
        /// <summary>
        /// The foreign keys are dropped before the indexes and the table that depend on them.
        /// </summary>
        public override void Down()
        {
            DropForeignKey("dbo.ApiTransactionLimits", "UserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.ApiTransactionLimits", "DeletedByUserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.ApiTransactionLimits", "CreatedByUserId", "dbo.AspNetUsers");
            DropIndex("dbo.ApiTransactionLimits", new[] { "DeletedByUserId" });
            DropIndex("dbo.ApiTransactionLimits", new[] { "CreatedByUserId" });
            DropIndex("dbo.ApiTransactionLimits", new[] { "UserId", "DateCreatedUtc" });
            DropColumn("dbo.TimestampRequesters", "IsEnabled");
            DropColumn("dbo.TimestampRequesters", "IsAvailable");
            DropColumn("dbo.TimestampRequesters", "Deleted");
            DropColumn("dbo.Events", "ClientLibVersion");
            DropColumn("dbo.Events", "ClientLibId");
            // The table is dropped last, once nothing still refers to it.
            DropTable("dbo.ApiTransactionLimits");
        }
    }
}

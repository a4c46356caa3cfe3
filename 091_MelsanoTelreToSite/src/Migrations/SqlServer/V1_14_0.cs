namespace Melsano.TelreTo.Site.Migrations.SQLServer {
    using System;
    using System.Data.Entity.Migrations;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class V1_14_0 : DbMigration {
        public override void Up() {
            CreateTable(
                "dbo.ApiTransactionLimits",
                c => new {
                    Id = c.Guid(nullable: false),
                    DateCreatedUtc = c.DateTime(nullable: false),
                    UserId = c.String(maxLength: 128),
                    Window = c.String(nullable: false, maxLength: 8, fixedLength: true, unicode: false),
                    Deleted = c.Boolean(nullable: false),
                    DateDeletedUtc = c.DateTime(),
                    CreatedByUserId = c.String(maxLength: 128),
                    DeletedByUserId = c.String(maxLength: 128),
                    AuthUnitsInWindow = c.Int(),
                    SignatureUnitsInWindow = c.Int(),
                    DetachedSignatureUnitsInWindow = c.Int(),
                    CreatorIpAddress = c.String(),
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
            AddColumn("dbo.TimestampRequesters", "Deleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.TimestampRequesters", "IsAvailable", c => c.Boolean(nullable: false));
        }
        
        public override void Down() {
            DropForeignKey("dbo.ApiTransactionLimits", "UserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.ApiTransactionLimits", "DeletedByUserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.ApiTransactionLimits", "CreatedByUserId", "dbo.AspNetUsers");
            DropIndex("dbo.ApiTransactionLimits", new[] { "DeletedByUserId" });
            DropIndex("dbo.ApiTransactionLimits", new[] { "CreatedByUserId" });
            DropIndex("dbo.ApiTransactionLimits", new[] { "UserId", "DateCreatedUtc" });
            DropColumn("dbo.TimestampRequesters", "IsAvailable");
            DropColumn("dbo.TimestampRequesters", "Deleted");
            DropColumn("dbo.Events", "ClientLibVersion");
            DropColumn("dbo.Events", "ClientLibId");
            DropTable("dbo.ApiTransactionLimits");
        }
    }
}

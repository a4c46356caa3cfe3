/*
 * Entity Framework migration for SQL Server that creates the ApiTransactions table tied to
 * AspNetUsers, adds two non-nullable boolean flags to users and adds a fixed 20-byte binary column
 * to SignatureProcesses. Down undoes each step in reverse order.
 */
namespace Melsano.TelreTo.Site.Migrations.SQLServer
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ApiTransactions : DbMigration
    {
        public override void Up()
        {
            // Each row belongs to a user through UserId, and cascadeDelete removes a user's rows
            // when that user is deleted. The composite index puts UserId first, then DateUtc, so
            // it serves queries that filter by user and range or sort by date.
            CreateTable(
                "dbo.ApiTransactions",
                c => new
                    {
                        Id = c.Guid(nullable: false, identity: true),
                        DateUtc = c.DateTime(nullable: false, precision: 0),
                        UserId = c.String(nullable: false, maxLength: 8, fixedLength: true),
                        ClientUserIdentification = c.String(maxLength: 200),
                        Succeeded = c.Boolean(nullable: false),
                        Path = c.String(nullable: false, maxLength: 128),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.AspNetUsers", t => t.UserId, cascadeDelete: true)
                .Index(t => new { t.UserId, t.DateUtc });
            
            // The defaults fill rows that already exist, which these non-nullable columns need:
            // every current user gets true here and false for IsBlocked.
            AddColumn("dbo.AspNetUsers", "StoreTransactionDetails", c => c.Boolean(nullable: false, defaultValue: true));
            AddColumn("dbo.AspNetUsers", "IsBlocked", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.SignatureProcesses", "DataToSignSha1", c => c.Binary(maxLength: 20, fixedLength: true));
        }
        
        public override void Down()
        {
            // The foreign key and index go before DropTable, the reverse of how Up built them.
            DropForeignKey("dbo.ApiTransactions", "UserId", "dbo.AspNetUsers");
            DropIndex("dbo.ApiTransactions", new[] { "UserId", "DateUtc" });
            DropColumn("dbo.SignatureProcesses", "DataToSignSha1");
            DropColumn("dbo.AspNetUsers", "IsBlocked");
            DropColumn("dbo.AspNetUsers", "StoreTransactionDetails");
            DropTable("dbo.ApiTransactions");
        }
    }
}

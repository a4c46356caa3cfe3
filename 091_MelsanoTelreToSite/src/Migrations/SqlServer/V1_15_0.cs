/*
 * Adds an Invoices table owned by a user and lets each ApiTransaction point to at most one
 * invoice, then runs the Invoice_up script; Down runs Invoice_down first and then undoes the
 * schema changes in reverse.
 */
namespace Melsano.TelreTo.Site.Migrations.SQLServer
{
    using System;
    using System.Data.Entity.Migrations;

    public partial class V1_15_0 : DbMigration
    {
        public override void Up()
        {
            // Id is not an identity column, so every insert must supply its own Guid.
            CreateTable(
                "dbo.Invoices",
                c => new
                    {
                        Id = c.Guid(nullable: false, identity: false),
                        UserId = c.String(nullable: false, maxLength: 128),
                        CreationDatetime = c.DateTime(nullable: false),
                        DueDatetime = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.AspNetUsers", t => t.UserId)
                .Index(t => t.UserId);
            // The column is nullable, so existing transactions stay valid without an invoice.
            AddColumn("dbo.ApiTransactions", "InvoiceId", c => c.Guid());
            CreateIndex("dbo.ApiTransactions", "InvoiceId");
            AddForeignKey("dbo.ApiTransactions", "InvoiceId", "dbo.Invoices", "Id");

            // Runs after the table, column, index and key exist, so the script can rely on them.
            Sql(DbScripts.Invoice_up);
        }
        
        public override void Down()
        {
            Sql(DbScripts.Invoice_down);

            // Foreign keys are removed before the indexes, column and table they depend on.
            DropForeignKey("dbo.Invoices", "UserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.ApiTransactions", "InvoiceId", "dbo.Invoices");
            DropIndex("dbo.Invoices", new[] { "UserId" });
            DropIndex("dbo.ApiTransactions", new[] { "InvoiceId" });
            DropColumn("dbo.ApiTransactions", "InvoiceId");
            DropTable("dbo.Invoices");
        }
    }
}

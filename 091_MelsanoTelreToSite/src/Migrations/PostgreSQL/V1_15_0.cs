/*
 * Entity Framework migration that creates an Invoices table owned by users, lets each API
 * transaction optionally point at an invoice, and then runs an extra SQL script. Down undoes these
 * steps, running the matching down script first while the tables and constraints it may use still
 * exist.
 */
using System;
using System.Data.Entity.Migrations;

namespace Melsano.TelreTo.Site.Migrations.PostgreSQL {
    public partial class V1_15_0 : DbMigration {
        public override void Up() {
            // Deleting a user cascades to that user's invoices.
            CreateTable(
                "dbo.Invoices",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        UserId = c.String(nullable: false, maxLength: 128),
                        PaymentDate = c.DateTime(nullable: false),
                        ExpirationDate = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.AspNetUsers", t => t.UserId, cascadeDelete: true)
                .Index(t => t.UserId);
            
            // The column is nullable, so existing transactions stay valid without an invoice.
            AddColumn("dbo.ApiTransactions", "InvoiceId", c => c.Guid());
            CreateIndex("dbo.ApiTransactions", "InvoiceId");
            AddForeignKey("dbo.ApiTransactions", "InvoiceId", "dbo.Invoices", "Id");
            Sql(DbScripts.Invoice_up);
        }
        
        public override void Down() {
            Sql(DbScripts.Invoice_down);
            DropForeignKey("dbo.Invoices", "UserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.ApiTransactions", "InvoiceId", "dbo.Invoices");
            DropIndex("dbo.Invoices", new[] { "UserId" });
            DropIndex("dbo.ApiTransactions", new[] { "InvoiceId" });
            DropColumn("dbo.ApiTransactions", "InvoiceId");
            // The table is dropped last, after the foreign key from ApiTransactions that
            // references it has been removed.
            DropTable("dbo.Invoices");
        }
    }
}

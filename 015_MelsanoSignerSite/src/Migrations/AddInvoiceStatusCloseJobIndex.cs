/*
 * An Entity Framework Core migration that adds a composite, non-unique index on the Invoices table
 * over StatusCode, CloseInvoiceJobId, Year and Month, and drops it on rollback.
 */
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.Signer.Site.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260909000215_AddInvoiceStatusCloseJobIndex")]
    public partial class AddInvoiceStatusCloseJobIndex : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Column order sets which lookups the index can seek on, leading with StatusCode and
            // then the other columns in turn.
            migrationBuilder.CreateIndex(
                name: "IX_Invoices_StatusCode_CloseInvoiceJobId_Year_Month",
                table: "Invoices",
                columns: new[] { "StatusCode", "CloseInvoiceJobId", "Year", "Month" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The name must match the one created in Up, or the rollback targets an index that
            // does not exist.
            migrationBuilder.DropIndex(
                name: "IX_Invoices_StatusCode_CloseInvoiceJobId_Year_Month",
                table: "Invoices");
        }
    }
}

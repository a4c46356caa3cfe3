/*
 * Adds two nullable integer columns, SignatureSheetFirstPage and SignatureSheetPageCount, to the
 * Documents table, and Down drops them again. Because both columns are nullable they need no
 * default value, so rows that already exist keep null in both.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.Signer.Site.Migrations.Postgres
{
    /// <inheritdoc />
    public partial class DocumentSignatureSheet : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<int>(
                name: "SignatureSheetFirstPage",
                table: "Documents",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "SignatureSheetPageCount",
                table: "Documents",
                type: "integer",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops exactly the two columns Up added, so rolling back discards any values
            // stored in them.
            migrationBuilder.DropColumn(
                name: "SignatureSheetFirstPage",
                table: "Documents");

            migrationBuilder.DropColumn(
                name: "SignatureSheetPageCount",
                table: "Documents");
        }
    }
}

/*
 * An Entity Framework Core migration for the Postgres context: Up adds a required boolean
 * RequiresManualApproval column to DocumentValidations, and Down removes it again.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(global::Melsano.AmpliaRegNg.Site.Entities.PostgresDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20251006102731_AddedDocumentValidationManualApproval")]
    public partial class AddedDocumentValidationManualApproval : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so the false default gives every existing row a value
            // and lets the column be added to a table that already holds data.
            migrationBuilder.AddColumn<bool>(
                name: "RequiresManualApproval",
                table: "DocumentValidations",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back drops the column together with any approval flags already stored in it;
            // re-applying Up resets every row to false.
            migrationBuilder.DropColumn(
                name: "RequiresManualApproval",
                table: "DocumentValidations");
        }
    }
}

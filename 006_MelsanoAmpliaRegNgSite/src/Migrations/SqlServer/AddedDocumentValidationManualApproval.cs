/*
 * Entity Framework Core migration for SQL Server that adds a non-nullable boolean
 * RequiresManualApproval column to DocumentValidations and drops it on rollback.
 */
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20251006102700_AddedDocumentValidationManualApproval")]
    public partial class AddedDocumentValidationManualApproval : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default of false fills existing rows, which lets a NOT NULL bit column be added
            // to a table that already has data.
            migrationBuilder.AddColumn<bool>(
                name: "RequiresManualApproval",
                table: "DocumentValidations",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards all stored flag values, and applying Up again resets every row
            // to false.
            migrationBuilder.DropColumn(
                name: "RequiresManualApproval",
                table: "DocumentValidations");
        }
    }
}

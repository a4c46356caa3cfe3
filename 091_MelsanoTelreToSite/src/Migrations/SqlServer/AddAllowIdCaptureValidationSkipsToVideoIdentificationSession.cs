/*
 * Entity Framework Core migration that adds a nullable boolean AllowIdCaptureValidationSkips
 * column to the BioSessions table on SQL Server, and drops it again on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.SqlServer
{
    using Entities;

    /// <inheritdoc />
    public partial class AddAllowIdCaptureValidationSkipsToVideoIdentificationSession : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable, the column can be added to existing rows without a default; they
            // hold NULL.
            migrationBuilder.AddColumn<bool>(
                name: "AllowIdCaptureValidationSkips",
                table: "BioSessions",
                type: "bit",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards any values already stored in this column.
            migrationBuilder.DropColumn(
                name: "AllowIdCaptureValidationSkips",
                table: "BioSessions");
        }
    }
}

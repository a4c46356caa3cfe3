/*
 * Adds a nullable boolean column, AllowIdCaptureValidationSkips, to the BioSessions table when the
 * Postgres schema is upgraded, and drops it again on downgrade.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    /// <inheritdoc />
    [DbContext(typeof(Entities.PostgresDbContext))]
    [Migration("20260729212625_AddAllowIdCaptureValidationSkipsToVideoIdentificationSession")]
    public partial class AddAllowIdCaptureValidationSkipsToVideoIdentificationSession : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing rows receive NULL and no default value is
            // needed.
            migrationBuilder.AddColumn<bool>(
                name: "AllowIdCaptureValidationSkips",
                table: "BioSessions",
                type: "boolean",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverses Up; any values stored in the column are lost.
            migrationBuilder.DropColumn(
                name: "AllowIdCaptureValidationSkips",
                table: "BioSessions");
        }
    }
}

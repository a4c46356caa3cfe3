/*
 * Adds eight nullable columns to the BioSessions table, holding a captured position with its
 * accuracy, a reported position, a geolocation status, a denial message and a self-declared
 * location text. Entity Framework Core runs Up when the migration is applied and Down when it is
 * reverted, and both touch the same eight columns.
 */
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20260605190828_AddBioSessionGeolocationCapture")]
    public partial class AddBioSessionGeolocationCapture : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because every new column is nullable, existing rows simply get NULL and no default
            // value is needed; decimal(10,2) keeps two digits after the point and up to eight
            // before it.
            migrationBuilder.AddColumn<decimal>(
                name: "CapturedAccuracyMeters",
                table: "BioSessions",
                type: "decimal(10,2)",
                nullable: true);

            // decimal(10,7) leaves three digits before the point and seven after, so the whole
            // latitude and longitude ranges fit, e.g. -122.4194155.
            migrationBuilder.AddColumn<decimal>(
                name: "CapturedLatitude",
                table: "BioSessions",
                type: "decimal(10,7)",
                nullable: true);

            migrationBuilder.AddColumn<decimal>(
                name: "CapturedLongitude",
                table: "BioSessions",
                type: "decimal(10,7)",
                nullable: true);

            // The type and maxLength both say 2048 characters, so the schema and the model agree
            // on the limit.
            migrationBuilder.AddColumn<string>(
                name: "GeolocationDeniedMessage",
                table: "BioSessions",
                type: "nvarchar(2048)",
                maxLength: 2048,
                nullable: true);

            // The status is stored as free text of up to 255 characters rather than as a numeric
            // code.
            migrationBuilder.AddColumn<string>(
                name: "GeolocationStatus",
                table: "BioSessions",
                type: "nvarchar(255)",
                maxLength: 255,
                nullable: true);

            // Same precision as the captured coordinates, so both positions can be compared digit
            // for digit.
            migrationBuilder.AddColumn<decimal>(
                name: "ReportedLatitude",
                table: "BioSessions",
                type: "decimal(10,7)",
                nullable: true);

            migrationBuilder.AddColumn<decimal>(
                name: "ReportedLongitude",
                table: "BioSessions",
                type: "decimal(10,7)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "SelfDeclaredLocation",
                table: "BioSessions",
                type: "nvarchar(2048)",
                maxLength: 2048,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these columns discards any location data already stored in them.
            migrationBuilder.DropColumn(
                name: "CapturedAccuracyMeters",
                table: "BioSessions");

            migrationBuilder.DropColumn(
                name: "CapturedLatitude",
                table: "BioSessions");

            migrationBuilder.DropColumn(
                name: "CapturedLongitude",
                table: "BioSessions");

            migrationBuilder.DropColumn(
                name: "GeolocationDeniedMessage",
                table: "BioSessions");

            migrationBuilder.DropColumn(
                name: "GeolocationStatus",
                table: "BioSessions");

            migrationBuilder.DropColumn(
                name: "ReportedLatitude",
                table: "BioSessions");

            migrationBuilder.DropColumn(
                name: "ReportedLongitude",
                table: "BioSessions");

            migrationBuilder.DropColumn(
                name: "SelfDeclaredLocation",
                table: "BioSessions");
        }
    }
}

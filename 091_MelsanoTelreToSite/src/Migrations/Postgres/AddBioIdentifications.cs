/*
 * Reverts the bio identification schema changes. Down removes the BioSessions foreign keys to
 * BioSubjects and FaceTecAbisMatches, drops the three FaceTecAbis tables, then drops BioSessions
 * indexes and the columns added to Subscriptions and BioSessions. Constraints go before the tables
 * and columns they link.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    /// <inheritdoc />
    public partial class AddBioIdentifications : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Both foreign keys are dropped first. The second references FaceTecAbisMatches, and
            // PostgreSQL refuses to drop a table still referenced by a foreign key.
            migrationBuilder.DropForeignKey(
                name: "FK_BioSessions_BioSubjects_IdentifiedSubjectId",
                table: "BioSessions");

            migrationBuilder.DropForeignKey(
                name: "FK_BioSessions_FaceTecAbisMatches_BestMatchId",
                table: "BioSessions");

            migrationBuilder.DropTable(
                name: "FaceTecAbisMatches");

            migrationBuilder.DropTable(
                name: "FaceTecAbisRecords");

            migrationBuilder.DropTable(
                name: "FaceTecAbisDatabases");

            // The indexes on BestMatchId and IdentifiedSubjectId are removed before those columns
            // are dropped below.
            migrationBuilder.DropIndex(
                name: "IX_BioSessions_BestMatchId",
                table: "BioSessions");

            migrationBuilder.DropIndex(
                name: "IX_BioSessions_IdentifiedSubjectId",
                table: "BioSessions");

            migrationBuilder.DropColumn(
                name: "BioIdentificationsEnabled",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "EnrollmentIdentifyDuplicates",
                table: "Subscriptions");

            // Dropping these four BioSessions columns discards any match and identification values
            // stored in them.
            migrationBuilder.DropColumn(
                name: "BestMatchId",
                table: "BioSessions");

            migrationBuilder.DropColumn(
                name: "IdentificationFailureCode",
                table: "BioSessions");

            migrationBuilder.DropColumn(
                name: "IdentifiedSubjectId",
                table: "BioSessions");

            migrationBuilder.DropColumn(
                name: "MatchLevel",
                table: "BioSessions");
        }
    }
}

/*
 * Reverses the bio identification schema change by removing the BioSessions foreign keys, then the
 * three FaceTecAbis tables, then the indexes and added columns on BioSessions and Subscriptions.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.SqlServer;

/// <inheritdoc />
public partial class AddBioIdentifications : Migration
{
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // The foreign keys go first because SQL Server refuses to drop a table, such as
        // FaceTecAbisMatches, while a constraint still references it.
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

        // These indexes cover BestMatchId and IdentifiedSubjectId, so they must be dropped before
        // those columns, because SQL Server will not remove an indexed column.
        migrationBuilder.DropIndex(
            name: "IX_BioSessions_BestMatchId",
            table: "BioSessions");

        migrationBuilder.DropIndex(
            name: "IX_BioSessions_IdentifiedSubjectId",
            table: "BioSessions");

        // Dropping these columns discards any data stored in them, so running this step and then
        // the Up step does not restore prior values.
        migrationBuilder.DropColumn(
            name: "BioIdentificationsEnabled",
            table: "Subscriptions");

        migrationBuilder.DropColumn(
            name: "EnrollmentIdentifyDuplicates",
            table: "Subscriptions");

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

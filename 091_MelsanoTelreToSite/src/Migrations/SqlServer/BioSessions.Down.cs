/*
 * Reverses a schema change when the migration is rolled back. All six foreign keys go first, then
 * the five tables, then indexes and columns on FaceTecSessions and FaceTecAttempts. Last, it
 * restores the two Subscriptions flags, a nullable ParentId column on FaceTecAttempts and a
 * composite index on FaceTecSessions. Each step depends on the ones before it, so the call order
 * inside Down must be kept.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814

namespace Melsano.TelreTo.Site.Migrations.SqlServer
{
    public partial class BioSessions : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Every foreign key is dropped before any table, because SQL Server refuses to drop a
            // table that another table's constraint still references. That covers both the
            // constraints held by FaceTecSessions and those among the dropped tables.
            migrationBuilder.DropForeignKey(
                name: "FK_FaceTecSessions_BioSessions_BioSessionId",
                table: "FaceTecSessions");

            migrationBuilder.DropForeignKey(
                name: "FK_FaceTecSessions_FaceTecSubjects_AuthenticationSubjectId",
                table: "FaceTecSessions");

            migrationBuilder.DropForeignKey(
                name: "FK_BioIdentificationDocuments_BioSessions_EnrollmentId",
                table: "BioIdentificationDocuments");

            migrationBuilder.DropForeignKey(
                name: "FK_BioIdentificationDocuments_BioSubjects_SubjectId",
                table: "BioIdentificationDocuments");

            migrationBuilder.DropForeignKey(
                name: "FK_FaceTecSubjects_BioSubjects_BioSubjectId",
                table: "FaceTecSubjects");

            migrationBuilder.DropForeignKey(
                name: "FK_FaceTecFaceMaps_FaceTecSubjects_SubjectId",
                table: "FaceTecFaceMaps");

            // With all their foreign keys already gone, these five tables can be dropped in any
            // order. Without that, for example, BioSessions could not go while
            // BioIdentificationDocuments still pointed at it.
            migrationBuilder.DropTable(
                name: "BioSessions");

            migrationBuilder.DropTable(
                name: "BioSubjects");

            migrationBuilder.DropTable(
                name: "BioIdentificationDocuments");

            migrationBuilder.DropTable(
                name: "FaceTecSubjects");

            migrationBuilder.DropTable(
                name: "FaceTecFaceMaps");

            // These indexes cover the columns dropped below. They must be removed first, since SQL
            // Server will not drop a column that an index still depends on.
            migrationBuilder.DropIndex(
                name: "IX_FaceTecSessions_AuthenticationSubjectId",
                table: "FaceTecSessions");

            migrationBuilder.DropIndex(
                name: "IX_FaceTecSessions_BioSessionId",
                table: "FaceTecSessions");

            migrationBuilder.DropIndex(
                name: "IX_FaceTecSessions_SubscriptionId",
                table: "FaceTecSessions");

            migrationBuilder.DropIndex(
                name: "IX_FaceTecAttempts_FaceScanHash",
                table: "FaceTecAttempts");

            migrationBuilder.DropIndex(
                name: "IX_FaceTecAttempts_IdScanHash",
                table: "FaceTecAttempts");

            migrationBuilder.DropColumn(
                name: "AuthenticationSubjectId",
                table: "FaceTecSessions");

            migrationBuilder.DropColumn(
                name: "BioSessionId",
                table: "FaceTecSessions");

            migrationBuilder.DropColumn(
                name: "FaceScanHash",
                table: "FaceTecAttempts");

            migrationBuilder.DropColumn(
                name: "IdScanHash",
                table: "FaceTecAttempts");

            migrationBuilder.DropColumn(
                name: "JsonStorageBlobVersion",
                table: "FaceTecAttempts");

            // Non-nullable columns added to a populated table need a default. Every existing
            // subscription row gets false for both flags.
            migrationBuilder.AddColumn<bool>(
                name: "StoreFaceTecSessionData",
                table: "Subscriptions",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "SuppressFaceTecSessionData",
                table: "Subscriptions",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // Nullable with no default, so existing attempt rows get NULL. Values longer than 50
            // characters are rejected by the column type.
            migrationBuilder.AddColumn<string>(
                name: "ParentId",
                table: "FaceTecAttempts",
                type: "nvarchar(50)",
                maxLength: 50,
                nullable: true);

            // Column order matters here: queries filtering on SubscriptionId alone can seek this
            // index, but queries on ParentId alone cannot.
            migrationBuilder.CreateIndex(
                name: "IX_FaceTecSessions_SubscriptionId_ParentId",
                table: "FaceTecSessions",
                columns: new[] { "SubscriptionId", "ParentId" });
        }
    }
}

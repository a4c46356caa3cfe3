using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    public partial class BioSessions : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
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

            migrationBuilder.AddColumn<bool>(
                name: "StoreFaceTecSessionData",
                table: "Subscriptions",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "SuppressFaceTecSessionData",
                table: "Subscriptions",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<string>(
                name: "ParentId",
                table: "FaceTecAttempts",
                type: "character varying(50)",
                maxLength: 50,
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_FaceTecSessions_SubscriptionId_ParentId",
                table: "FaceTecSessions",
                columns: new[] { "SubscriptionId", "ParentId" });
        }
    }
}

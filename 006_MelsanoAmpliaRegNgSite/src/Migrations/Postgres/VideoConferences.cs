/*
 * Reverses a PostgreSQL schema migration: it removes the VideoConferences table and the link to it
 * from Orders, drops the added columns from Orders, EventData and CertificateTypes, and restores
 * AllowOnlineRenewal on RegistrationAgents.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Melsano.AmpliaRegNg.Site.Entities;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    public partial class VideoConferences : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key must go first, since the database will not drop VideoConferences
            // while Orders still references it.
            migrationBuilder.DropForeignKey(
                name: "FK_Orders_VideoConferences_ActiveVideoConferenceId",
                table: "Orders");

            migrationBuilder.DropTable(
                name: "VideoConferences");

            // The index covers ActiveVideoConferenceId, so it is dropped before that column is
            // removed.
            migrationBuilder.DropIndex(
                name: "IX_Orders_ActiveVideoConferenceId",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "ActiveVideoConferenceId",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "RowVersion",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "FaceValidationProbability",
                table: "EventData");

            migrationBuilder.DropColumn(
                name: "FaceValidationResponseAvailable",
                table: "EventData");

            migrationBuilder.DropColumn(
                name: "FaceValidationSimilarity",
                table: "EventData");

            migrationBuilder.DropColumn(
                name: "AllowVideoConference",
                table: "CertificateTypes");

            migrationBuilder.AddColumn<bool>(
                name: "AllowOnlineRenewal",
                table: "RegistrationAgents",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }
    }
}

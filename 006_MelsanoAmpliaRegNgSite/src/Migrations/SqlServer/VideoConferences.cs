/*
 * Reverts an EF Core schema change. It removes the video conference table and the orders' link to
 * it, drops the columns added to orders, event data and certificate types, and restores a boolean
 * column on registration agents.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer;


public partial class VideoConferences : Migration {
    protected override void Down(MigrationBuilder migrationBuilder) {
        // The foreign key must go first because it references VideoConferences, and SQL Server
        // won't drop a referenced table.
        migrationBuilder.DropForeignKey(
            name: "FK_Orders_VideoConferences_ActiveVideoConferenceId",
            table: "Orders");

        migrationBuilder.DropTable(
            name: "VideoConferences");

        // The index goes before its column, which SQL Server won't drop while indexed.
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

        // Non-nullable, so existing rows get false.
        migrationBuilder.AddColumn<bool>(
            name: "AllowOnlineRenewal",
            table: "RegistrationAgents",
            type: "bit",
            nullable: false,
            defaultValue: false);
    }
}

/*
 * Reverts the initial PostgreSQL schema by removing every table this migration's rollback names.
 * It first drops four foreign keys that point at Subscriptions or Documents, and only then drops
 * the tables. Dropping the keys first lets the tables go in an order where a parent is removed
 * before its children.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    public partial class Initial : Migration
    {
        /// <summary>
        /// Entity Framework Core runs this when the database is rolled back past this migration, so
        /// all data in these tables is lost.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // These four foreign key drops must come before any DropTable call. Without them,
            // PostgreSQL would refuse to drop Subscriptions or Documents while other tables still
            // reference them.
            migrationBuilder.DropForeignKey(
                name: "FK_Documents_Subscriptions_SubscriptionId",
                table: "Documents");

            migrationBuilder.DropForeignKey(
                name: "FK_SecurityContexts_Subscriptions_SubscriptionId",
                table: "SecurityContexts");

            migrationBuilder.DropForeignKey(
                name: "FK_SignatureSessions_Subscriptions_SubscriptionId",
                table: "SignatureSessions");

            migrationBuilder.DropForeignKey(
                name: "FK_Signatures_Documents_DocumentId",
                table: "Signatures");

            migrationBuilder.DropTable(
                name: "ApplicationKeys");

            migrationBuilder.DropTable(
                name: "DataMigrationsHistory");

            migrationBuilder.DropTable(
                name: "DataProtectionKeys");

            migrationBuilder.DropTable(
                name: "DocumentKeyProvisionalMetadata");

            migrationBuilder.DropTable(
                name: "DocumentMetadata");

            migrationBuilder.DropTable(
                name: "EventNotifications");

            migrationBuilder.DropTable(
                name: "Events");

            migrationBuilder.DropTable(
                name: "FileValidationLog");

            migrationBuilder.DropTable(
                name: "Invites");

            migrationBuilder.DropTable(
                name: "SecurityContextItems");

            migrationBuilder.DropTable(
                name: "SignaturePendencies");

            migrationBuilder.DropTable(
                name: "SubscriptionAccess");

            migrationBuilder.DropTable(
                name: "UsedNonces");

            migrationBuilder.DropTable(
                name: "VerifiedChallenges");

            migrationBuilder.DropTable(
                name: "WebhookNotifications");

            migrationBuilder.DropTable(
                name: "DocumentKeys");

            migrationBuilder.DropTable(
                name: "Agents");

            // Subscriptions goes while Documents, SecurityContexts and SignatureSessions still
            // exist. This works only because their foreign keys to it were dropped at the start.
            migrationBuilder.DropTable(
                name: "Subscriptions");

            migrationBuilder.DropTable(
                name: "Documents");

            // Signatures outlives Documents here, which is allowed because
            // FK_Signatures_Documents_DocumentId was removed earlier.
            migrationBuilder.DropTable(
                name: "Signatures");

            migrationBuilder.DropTable(
                name: "SignatureSessions");

            migrationBuilder.DropTable(
                name: "Certificates");

            migrationBuilder.DropTable(
                name: "SecurityContexts");
        }
    }
}

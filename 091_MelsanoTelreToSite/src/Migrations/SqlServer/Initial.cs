/*
 * Reverting this initial migration tears down its schema: the foreign key from SecurityContexts to
 * Subscriptions goes first, then each of fifteen tables is dropped in a fixed sequence.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.TelreTo.Site.Migrations.SqlServer
{
    public partial class Initial : Migration
    {
        /// <summary>
        /// Runs when the migration is rolled back and leaves none of these tables behind.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // SQL Server refuses to drop a table that a foreign key still references, so this
            // constraint must go before Subscriptions is dropped.
            migrationBuilder.DropForeignKey(
                name: "FK_SecurityContexts_Subscriptions_SubscriptionId",
                table: "SecurityContexts");

            migrationBuilder.DropTable(
                name: "ApplicationKeys");

            migrationBuilder.DropTable(
                name: "DataProtectionKeys");

            migrationBuilder.DropTable(
                name: "DocumentPendencies");

            migrationBuilder.DropTable(
                name: "EventNotifications");

            migrationBuilder.DropTable(
                name: "Events");

            migrationBuilder.DropTable(
                name: "Invites");

            migrationBuilder.DropTable(
                name: "SecurityContextItems");

            migrationBuilder.DropTable(
                name: "SubscriptionAccess");

            migrationBuilder.DropTable(
                name: "VerifiedChallenges");

            migrationBuilder.DropTable(
                name: "WebhookNotifications");

            migrationBuilder.DropTable(
                name: "Documents");

            migrationBuilder.DropTable(
                name: "Certificates");

            migrationBuilder.DropTable(
                name: "Agents");

            migrationBuilder.DropTable(
                name: "SignatureSessions");

            // This works while SecurityContexts still exists only because its foreign key was
            // removed first.
            migrationBuilder.DropTable(
                name: "Subscriptions");

            migrationBuilder.DropTable(
                name: "SecurityContexts");
        }
    }
}

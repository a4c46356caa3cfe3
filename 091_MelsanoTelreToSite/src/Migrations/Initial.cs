/*
 * Reverses the initial schema by first removing one foreign key and then dropping sixteen tables
 * one by one, in a fixed order.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.TelreTo.Site.Migrations
{
    public partial class Initial : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // SecurityContexts.SubscriptionId references Subscriptions, yet SecurityContexts is
            // dropped after Subscriptions, so this constraint must go first or the Subscriptions
            // drop would be blocked.
            migrationBuilder.DropForeignKey("FK_SecurityContexts_Subscriptions_SubscriptionId", "SecurityContexts");
            migrationBuilder.DropTable("ApplicationKeys");
            migrationBuilder.DropTable("DataProtectionKeys");
            migrationBuilder.DropTable("DocumentPendencies");
            migrationBuilder.DropTable("EventNotifications");
            migrationBuilder.DropTable("Events");
            migrationBuilder.DropTable("Invites");
            migrationBuilder.DropTable("SecurityContextItems");
            migrationBuilder.DropTable("SubscriptionAccess");
            migrationBuilder.DropTable("VerifiedChallenges");
            migrationBuilder.DropTable("WebhookNotifications");
            migrationBuilder.DropTable("Documents");
            migrationBuilder.DropTable("Certificates");
            migrationBuilder.DropTable("Agents");
            migrationBuilder.DropTable("SignatureSessions");
            // This drop can succeed only because the SecurityContexts key to it was removed at the
            // start.
            migrationBuilder.DropTable("Subscriptions");
            migrationBuilder.DropTable("SecurityContexts");
        }
    }
}

/*
 * Reverses the site's initial schema: Down removes the foreign key from Agents to Subscriptions,
 * then drops the tables one by one, ending with Subscriptions and Agents.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.Signer.Site.Migrations
{
    public partial class Initial : Migration
    {
        /// <summary>
        /// Operations run in the listed order, and a table can only be dropped once no remaining
        /// foreign key still points at it.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Removing this key first lets Subscriptions be dropped before Agents, even though
            // Agents still references it.
            migrationBuilder.DropForeignKey(
                name: "FK_Agents_Subscriptions_SubscriptionId",
                table: "Agents");

            migrationBuilder.DropTable(
                name: "ApplicationKeys");

            migrationBuilder.DropTable(
                name: "Certificates");

            migrationBuilder.DropTable(
                name: "DocumentUsers");

            migrationBuilder.DropTable(
                name: "Events");

            migrationBuilder.DropTable(
                name: "FolderAccesses");

            migrationBuilder.DropTable(
                name: "Invites");

            migrationBuilder.DropTable(
                name: "Notifications");

            migrationBuilder.DropTable(
                name: "Observers");

            migrationBuilder.DropTable(
                name: "Settings");

            migrationBuilder.DropTable(
                name: "SignRuleUsers");

            migrationBuilder.DropTable(
                name: "SubscriptionAccess");

            migrationBuilder.DropTable(
                name: "VerifiedChallenges");

            // These four come after the tables above them, so any of those tables that reference
            // them are already gone.
            migrationBuilder.DropTable(
                name: "FlowActions");

            migrationBuilder.DropTable(
                name: "Documents");

            migrationBuilder.DropTable(
                name: "Folders");

            migrationBuilder.DropTable(
                name: "SignedDocuments");

            migrationBuilder.DropTable(
                name: "Subscriptions");

            // Agents goes last, after the Subscriptions table its removed foreign key pointed to.
            migrationBuilder.DropTable(
                name: "Agents");
        }
    }
}

/*
 * Rolls the database schema back by dropping twenty-one tables, one DropTable call per table, so
 * that nothing from this migration remains.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.Psc.Site.Migrations.SqlServer
{
    public partial class Initial : Migration
    {
        /// <summary>
        /// EF Core runs this when the database is reverted to before this migration, and every
        /// listed table is deleted along with all of its rows.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // SQL Server refuses to drop a table that another table still references through a
            // foreign key, so any reordering must keep referencing tables ahead of the ones they
            // point to.
            migrationBuilder.DropTable(
                name: "PendingSignatures");

            migrationBuilder.DropTable(
                name: "Notifications");

            migrationBuilder.DropTable(
                name: "Secrets");

            migrationBuilder.DropTable(
                name: "Servers");

            migrationBuilder.DropTable(
                name: "CertificateNotifications");

            migrationBuilder.DropTable(
                name: "ApplicationKeys");

            migrationBuilder.DropTable(
                name: "DataProtectionKeys");

            migrationBuilder.DropTable(
                name: "Events");

            migrationBuilder.DropTable(
                name: "Invites");

            migrationBuilder.DropTable(
                name: "PairedDevices");

            migrationBuilder.DropTable(
                name: "PairedUsers");

            migrationBuilder.DropTable(
                name: "PscScopes");

            migrationBuilder.DropTable(
                name: "PscTokens");

            migrationBuilder.DropTable(
                name: "SubscriptionAccess");

            migrationBuilder.DropTable(
                name: "VerifiedChallenges");

            migrationBuilder.DropTable(
                name: "Devices");

            migrationBuilder.DropTable(
                name: "PscAuthorizations");

            migrationBuilder.DropTable(
                name: "PscApplications");

            migrationBuilder.DropTable(
                name: "Certificates");

            migrationBuilder.DropTable(
                name: "Agents");

            // Subscriptions is dropped last; moving it earlier fails if a remaining table still
            // holds a foreign key to it.
            migrationBuilder.DropTable(
                name: "Subscriptions");
        }
    }
}

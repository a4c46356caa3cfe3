/*
 * Rolls back the initial PostgreSQL schema by dropping twenty-one tables, one DropTable call each,
 * in a fixed sequence that ends with Subscriptions.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.Psc.Site.Migrations.Postgres
{
    /// <inheritdoc />
    public partial class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Entity Framework Core runs Down when the database is migrated back past this
            // migration; each DropTable removes the table together with all its rows.
            migrationBuilder.DropTable(
                name: "PendingSignatures");

            // PostgreSQL rejects dropping a table while another table still holds a foreign key to
            // it, so moving a drop earlier in this sequence can make the rollback fail.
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
                name: "Notifications");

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
                name: "Certificates");

            migrationBuilder.DropTable(
                name: "PscApplications");

            migrationBuilder.DropTable(
                name: "Agents");

            // Subscriptions goes last, after SubscriptionAccess and every other table here, so no
            // drop above can still depend on it.
            migrationBuilder.DropTable(
                name: "Subscriptions");
        }
    }
}

/*
 * Reverts the Postgres schema as the Down step of an Entity Framework Core migration, in one part
 * of the partial Initial class. It drops four tables that nothing references, then five foreign
 * keys, then the remaining tables. Removing those constraints first lets CAs and Subscriptions be
 * dropped before the Agents, Templates, Certificates and Crls tables that reference them.
 */
using Melsano.Amplia.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace Melsano.Amplia.Site.Migrations.Postgres
{
    public partial class Initial : Migration
    {

        /// <summary>
        /// Steps run in the order written, so each drop must happen only after anything still
        /// pointing at that table is gone.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Tables the model gained since this Down was written; nothing references them.
            migrationBuilder.DropTable(name: "CertificateChainItens");
            migrationBuilder.DropTable(name: "WebhookNotifications");
            migrationBuilder.DropTable(name: "CachedIdns");
            migrationBuilder.DropTable(name: "Servers");

            // These five constraints link Agents, Certificates and Crls to CAs, and Agents and
            // Templates to Subscriptions. Postgres refuses to drop a table that a foreign key
            // still references, so they have to go before CAs or Subscriptions is dropped.
            migrationBuilder.DropForeignKey(
                name: "FK_Agents_CAs_DefaultCAId",
                table: "Agents");

            migrationBuilder.DropForeignKey(
                name: "FK_Certificates_CAs_CAId",
                table: "Certificates");

            migrationBuilder.DropForeignKey(
                name: "FK_Crls_CAs_CAId",
                table: "Crls");

            migrationBuilder.DropForeignKey(
                name: "FK_Agents_Subscriptions_SubscriptionId",
                table: "Agents");

            migrationBuilder.DropForeignKey(
                name: "FK_Templates_Subscriptions_SubscriptionId",
                table: "Templates");

            migrationBuilder.DropTable(
                name: "ApplicationKeys");

            migrationBuilder.DropTable(
                name: "DataMigrationsHistory");

            migrationBuilder.DropTable(
                name: "DataProtectionKeys");

            migrationBuilder.DropTable(
                name: "Events");

            migrationBuilder.DropTable(
                name: "Invites");

            migrationBuilder.DropTable(
                name: "ManagedCertificates");

            migrationBuilder.DropTable(
                name: "Orders");

            migrationBuilder.DropTable(
                name: "SubscriptionAccess");

            migrationBuilder.DropTable(
                name: "UsedOtps");

            migrationBuilder.DropTable(
                name: "VerifiedChallenges");

            migrationBuilder.DropTable(
                name: "OtpClients");

            // Dropping CAs ahead of Certificates and Crls succeeds only because their constraints
            // to CAs were removed earlier.
            migrationBuilder.DropTable(
                name: "CAs");

            migrationBuilder.DropTable(
                name: "Certificates");

            migrationBuilder.DropTable(
                name: "Crls");

            migrationBuilder.DropTable(
                name: "Keys");

            migrationBuilder.DropTable(
                name: "KeyStorePartitions");

            // Subscriptions goes before Agents and Templates for the same reason, since both of
            // their constraints to it are already dropped.
            migrationBuilder.DropTable(
                name: "Subscriptions");

            migrationBuilder.DropTable(
                name: "Agents");

            migrationBuilder.DropTable(
                name: "Templates");
        }
    }
}

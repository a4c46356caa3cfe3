/*
 * Defines the rollback step of an Entity Framework Core migration for SQL Server, dropping
 * twenty-six tables one after another. The fifteen drops before Orders come first, and Orders and
 * the tables after it come last.
 */
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    public partial class Initial : Migration
    {
        /// <summary>
        /// EF Core calls Down when the database is rolled back past this migration. Each DropTable
        /// call queues one operation, and the operations run in the order written.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // SQL Server will not drop a table that a foreign key still references. Any table
            // holding such a key must therefore be dropped before the table it points at.
            migrationBuilder.DropTable(
                name: "ApplicationKeys");

            migrationBuilder.DropTable(
                name: "CertificateUsers");

            migrationBuilder.DropTable(
                name: "DataProtectionKeys");

            migrationBuilder.DropTable(
                name: "Equipments");

            migrationBuilder.DropTable(
                name: "Events");

            migrationBuilder.DropTable(
                name: "HolderFiles");

            migrationBuilder.DropTable(
                name: "Invites");

            migrationBuilder.DropTable(
                name: "Notifications");

            migrationBuilder.DropTable(
                name: "OrderEvents");

            migrationBuilder.DropTable(
                name: "OrderNumbers");

            migrationBuilder.DropTable(
                name: "RegistrationAgentEvents");

            migrationBuilder.DropTable(
                name: "ReportTotals");

            migrationBuilder.DropTable(
                name: "SubscriptionAccessItem");

            migrationBuilder.DropTable(
                name: "SubscriptionActions");

            migrationBuilder.DropTable(
                name: "VerifiedChallenges");

            // Keep this sequence when adding or moving lines. Placing a table's drop above the
            // drop of a table that references it makes the rollback fail.
            migrationBuilder.DropTable(
                name: "Orders");

            migrationBuilder.DropTable(
                name: "RegistrationAgents");

            migrationBuilder.DropTable(
                name: "SubscriptionAccess");

            migrationBuilder.DropTable(
                name: "Certificates");

            migrationBuilder.DropTable(
                name: "Holders");

            migrationBuilder.DropTable(
                name: "CertificateTypes");

            migrationBuilder.DropTable(
                name: "Agents");

            migrationBuilder.DropTable(
                name: "Subscriptions");

            migrationBuilder.DropTable(
                name: "UserExtrasInformations");

            migrationBuilder.DropTable(
                name: "LegalRepresentants");

            // Responsibles is dropped last, so no other table in this list is left to reference
            // it.
            migrationBuilder.DropTable(
                name: "Responsibles");
        }
    }
}

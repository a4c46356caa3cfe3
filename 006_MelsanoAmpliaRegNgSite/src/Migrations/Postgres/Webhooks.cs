/*
 * Undoes a schema change: it removes the link from Orders to their creating Agent, drops the
 * OrderStatusTransitions and WebhookNotifications tables, and deletes the webhook columns from
 * Agents.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    /// <inheritdoc />
    public partial class Webhooks : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key is dropped first, before the index and the CreatorId column it is
            // built on are removed.
            migrationBuilder.DropForeignKey(
                name: "FK_Orders_Agents_CreatorId",
                table: "Orders");

            migrationBuilder.DropTable(
                name: "OrderStatusTransitions");

            migrationBuilder.DropTable(
                name: "WebhookNotifications");

            // The index on CreatorId goes before its column.
            migrationBuilder.DropIndex(
                name: "IX_Orders_CreatorId",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "CreatorId",
                table: "Orders");

            // Any webhook settings and secrets stored on Agents are lost when these two columns
            // are dropped.
            migrationBuilder.DropColumn(
                name: "WebhookProtectedSecret",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "WebhookSettingsJson",
                table: "Agents");
        }
    }
}

/*
 * Reverts a schema change by removing the payment gateway operations table and the gateway account
 * key from gateway customers, then restoring the unique index on subscription and gateway code.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.Signer.Site.Migrations
{
    /// <inheritdoc />
    public partial class PaymentGatewayOperations : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "PaymentGatewayOperations");

            // The index covers GatewayAccountKey, so it is dropped before that column is removed.
            migrationBuilder.DropIndex(
                name: "IX_GatewayCustomers_SubscriptionId_PaymentGatewayCode_GatewayAccountKey",
                table: "GatewayCustomers");

            migrationBuilder.DropColumn(
                name: "GatewayAccountKey",
                table: "GatewayCustomers");

            // Creating this unique index fails if rows share a subscription and gateway code but
            // differ only by account key.
            migrationBuilder.CreateIndex(
                name: "IX_GatewayCustomers_SubscriptionId_PaymentGatewayCode",
                table: "GatewayCustomers",
                columns: new[] { "SubscriptionId", "PaymentGatewayCode" },
                unique: true);
        }
    }
}

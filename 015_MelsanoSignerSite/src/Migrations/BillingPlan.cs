/*
 * Reverses the billing-plan schema change. It removes the foreign keys that point at BillingPlans,
 * drops the BillingPlans and Charges tables, and removes the indexes and billing columns it added
 * to Subscriptions, Invoices and GatewayInvoices. The steps run in a set order so that nothing
 * still depends on an object when that object is removed.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.Signer.Site.Migrations
{
    /// <inheritdoc />
    public partial class BillingPlan : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The three foreign keys go first, because BillingPlans cannot be dropped while
            // GatewayInvoices or Subscriptions rows still reference it through these constraints.
            migrationBuilder.DropForeignKey(
                name: "FK_GatewayInvoices_BillingPlans_BillingPlanId",
                table: "GatewayInvoices");

            migrationBuilder.DropForeignKey(
                name: "FK_Subscriptions_BillingPlans_BillingPlanId",
                table: "Subscriptions");

            migrationBuilder.DropForeignKey(
                name: "FK_Subscriptions_BillingPlans_PendingBillingPlanId",
                table: "Subscriptions");

            // Dropping the tables discards every stored plan and charge, so running this rollback
            // loses that data.
            migrationBuilder.DropTable(
                name: "BillingPlans");

            migrationBuilder.DropTable(
                name: "Charges");

            // The indexes on the plan-id columns are dropped before those columns, so no index
            // still covers a column when the column is removed.
            migrationBuilder.DropIndex(
                name: "IX_Subscriptions_BillingPlanId",
                table: "Subscriptions");

            migrationBuilder.DropIndex(
                name: "IX_Subscriptions_PendingBillingPlanId",
                table: "Subscriptions");

            migrationBuilder.DropIndex(
                name: "IX_GatewayInvoices_BillingPlanId",
                table: "GatewayInvoices");

            // The dropped columns lose their stored values, including credits, amounts, discounts
            // and the plan links.
            migrationBuilder.DropColumn(
                name: "BillingCredits",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "BillingPlanId",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "PendingBillingPlanId",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "LastAmountPaidForPlan",
                table: "Invoices");

            migrationBuilder.DropColumn(
                name: "NextInvoiceAdditionalCharges",
                table: "Invoices");

            migrationBuilder.DropColumn(
                name: "UsedBillingCredits",
                table: "Invoices");

            migrationBuilder.DropColumn(
                name: "AdditionalCharges",
                table: "GatewayInvoices");

            migrationBuilder.DropColumn(
                name: "BillingPlanId",
                table: "GatewayInvoices");

            migrationBuilder.DropColumn(
                name: "Discount",
                table: "GatewayInvoices");

            migrationBuilder.DropColumn(
                name: "Value",
                table: "GatewayInvoices");
        }
    }
}

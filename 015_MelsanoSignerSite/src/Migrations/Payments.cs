/*
 * An Entity Framework Core migration that extends the schema for invoice payments. It adds columns
 * to the existing Notifications and Invoices tables, then creates the GatewayInvoices, Payments,
 * GatewayCustomers and Creditcards tables with their indexes. GatewayCustomers and Creditcards
 * point at each other, so the Creditcards foreign key is declared inside its own CreateTable,
 * while the key from GatewayCustomers back to Creditcards is added only at the end, once both
 * tables exist. Operations run in the order written, and Invoices and Subscriptions must already
 * exist for the foreign keys to resolve.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using Melsano.Signer.Site.Entities;
#nullable disable

namespace Melsano.Signer.Site.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20210312204134_Payments")]
    public partial class Payments : Migration
    {
        /// <summary>
        /// Runs when the migration is applied and builds the schema for gateway invoices, payments,
        /// gateway customers and stored credit cards.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
           // The column is nullable, so existing notification rows get NULL. No foreign key is
           // declared, so the database does not check which row the value refers to.
           migrationBuilder.AddColumn<Guid>(
                name: "EntityId",
                table: "Notifications",
                nullable: true);

            // Narrows the column from nvarchar(max) to a 200-character limit. On SQL Server the
            // alter fails if any existing value is longer than 200 characters, so such rows must
            // be shortened first.
            migrationBuilder.AlterColumn<string>(
                name: "CloseInvoiceJobId",
                table: "Invoices",
                maxLength: 200,
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)",
                oldNullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ChargeInvoiceJobId",
                table: "Invoices",
                maxLength: 200,
                nullable: true);

            // Nullable, so invoices created before this migration simply have no due date.
            migrationBuilder.AddColumn<DateTime>(
                name: "DueDate",
                table: "Invoices",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "SelectedPaymentMethodCode",
                table: "Invoices",
                maxLength: 11,
                nullable: true);

            // The column is NOT NULL, so the default of 0 is what lets it be added to a table that
            // already has rows. Each existing invoice starts with TotalPaid = 0.
            migrationBuilder.AddColumn<decimal>(
                name: "TotalPaid",
                table: "Invoices",
                nullable: false,
                defaultValue: 0m);

            // Holds invoices issued through a payment gateway. The index on InvoiceId is not
            // unique, so one Invoice can have several gateway invoices, and deleting the Invoice
            // cascades to all of them.
            migrationBuilder.CreateTable(
                name: "GatewayInvoices",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    InvoiceId = table.Column<Guid>(nullable: false),
                    PaymentGatewayCode = table.Column<string>(maxLength: 14, nullable: false),
                    StatusCode = table.Column<string>(maxLength: 10, nullable: false),
                    FetchDateUtc = table.Column<DateTime>(nullable: false),
                    CreationDateUtc = table.Column<DateTime>(nullable: false),
                    PaidDateUtc = table.Column<DateTime>(nullable: true),
                    CanceledDateUtc = table.Column<DateTime>(nullable: true),
                    DueDate = table.Column<DateTime>(nullable: false),
                    PaymentRequestId = table.Column<string>(maxLength: 64, nullable: false),
                    IdReference = table.Column<string>(maxLength: 64, nullable: false),
                    PaymentMethodSelected = table.Column<string>(maxLength: 64, nullable: true),
                    Checkout = table.Column<string>(maxLength: 200, nullable: true),
                    Barcode = table.Column<string>(maxLength: 50, nullable: true),
                    Pdf = table.Column<string>(maxLength: 200, nullable: true),
                    DigitableLine = table.Column<string>(maxLength: 50, nullable: true),
                    PixCode = table.Column<string>(maxLength: 200, nullable: true),
                    TotalAmount = table.Column<decimal>(nullable: false),
                    InstallmentAmount = table.Column<decimal>(nullable: false),
                    InstallmentCount = table.Column<int>(nullable: false),
                    ExpirationDateUtc = table.Column<DateTime>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GatewayInvoices", x => x.Id);
                    // Cascade delete means removing an Invoices row also removes its gateway
                    // invoices without a separate delete.
                    table.ForeignKey(
                        name: "FK_GatewayInvoices_Invoices_InvoiceId",
                        column: x => x.InvoiceId,
                        principalTable: "Invoices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Records payments against an invoice. As with GatewayInvoices, many payments may
            // share one InvoiceId, and they are deleted together with their invoice.
            migrationBuilder.CreateTable(
                name: "Payments",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    InvoiceId = table.Column<Guid>(nullable: false),
                    Amount = table.Column<decimal>(nullable: false),
                    EndDateUtc = table.Column<DateTime>(nullable: false),
                    StatusCode = table.Column<string>(maxLength: 11, nullable: false),
                    CurrencyCode = table.Column<string>(maxLength: 3, nullable: false),
                    ReconcileId = table.Column<int>(nullable: false),
                    ReconcileStateCode = table.Column<string>(maxLength: 3, nullable: true),
                    PaymentGatewayCode = table.Column<string>(maxLength: 20, nullable: true),
                    PaymentMethodCode = table.Column<string>(maxLength: 11, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Payments", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Payments_Invoices_InvoiceId",
                        column: x => x.InvoiceId,
                        principalTable: "Invoices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Links a subscription to its customer record at a payment gateway.
            // SelectedCreditcardId is declared here without a constraint, because the Creditcards
            // table does not exist yet; its foreign key is added at the end of Up.
            migrationBuilder.CreateTable(
                name: "GatewayCustomers",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    GatewayCustomerId = table.Column<string>(maxLength: 64, nullable: true),
                    PaymentGatewayCode = table.Column<string>(maxLength: 10, nullable: false),
                    Description = table.Column<string>(maxLength: 200, nullable: true),
                    SubscriptionId = table.Column<Guid>(nullable: false),
                    SelectedPaymentMethodCode = table.Column<string>(maxLength: 11, nullable: true),
                    SelectedCreditcardId = table.Column<Guid>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GatewayCustomers", x => x.Id);
                    table.ForeignKey(
                        name: "FK_GatewayCustomers_Subscriptions_SubscriptionId",
                        column: x => x.SubscriptionId,
                        principalTable: "Subscriptions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Stores cards registered with a gateway customer. Each card must belong to one
            // GatewayCustomers row and is removed by cascade when that row is deleted.
            migrationBuilder.CreateTable(
                name: "Creditcards",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    GatewayReference = table.Column<string>(maxLength: 100, nullable: false),
                    Brand = table.Column<string>(maxLength: 20, nullable: false),
                    PaymentGatewayCode = table.Column<string>(maxLength: 10, nullable: false),
                    ExpirationYear = table.Column<int>(nullable: false),
                    ExpirationMonth = table.Column<int>(nullable: false),
                    HolderName = table.Column<string>(maxLength: 100, nullable: true),
                    MaskedNumber = table.Column<string>(maxLength: 64, nullable: false),
                    Description = table.Column<string>(maxLength: 200, nullable: true),
                    GatewayCustomerId = table.Column<Guid>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Creditcards", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Creditcards_GatewayCustomers_GatewayCustomerId",
                        column: x => x.GatewayCustomerId,
                        principalTable: "GatewayCustomers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateIndex(
                name: "IX_Creditcards_GatewayCustomerId",
                table: "Creditcards",
                column: "GatewayCustomerId");

            // The unique index lets a given card be the selected card of at most one gateway
            // customer. The IS NOT NULL filter allows any number of customers with no selected
            // card; without it, SQL Server would treat NULL as a value and allow only one such
            // row.
            migrationBuilder.CreateIndex(
                name: "IX_GatewayCustomers_SelectedCreditcardId",
                table: "GatewayCustomers",
                column: "SelectedCreditcardId",
                unique: true,
                filter: "[SelectedCreditcardId] IS NOT NULL");

            // Together with the unique flag, this allows at most one gateway customer per
            // subscription and gateway code. For example, a second row with the same
            // SubscriptionId and PaymentGatewayCode is rejected, but the same subscription under a
            // different gateway code is accepted.
            migrationBuilder.CreateIndex(
                name: "IX_GatewayCustomers_SubscriptionId_PaymentGatewayCode",
                table: "GatewayCustomers",
                columns: new[] { "SubscriptionId", "PaymentGatewayCode" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_GatewayInvoices_InvoiceId",
                table: "GatewayInvoices",
                column: "InvoiceId");

            // The key order, StatusCode first and then FetchDateUtc, serves lookups that match an
            // exact status and then range over or sort by fetch date. A query on FetchDateUtc
            // alone cannot seek on this index.
            migrationBuilder.CreateIndex(
                name: "IX_GatewayInvoices_StatusCode_FetchDateUtc",
                table: "GatewayInvoices",
                columns: new[] { "StatusCode", "FetchDateUtc" });

            migrationBuilder.CreateIndex(
                name: "IX_Payments_InvoiceId",
                table: "Payments",
                column: "InvoiceId");

            // Added last because it needs Creditcards to exist, and Creditcards in turn needs
            // GatewayCustomers. Restrict blocks deleting a card while a customer still has it
            // selected. Cascade here would close a cascade loop with the
            // Creditcards-to-GatewayCustomers key, and SQL Server rejects such cycles.
            migrationBuilder.AddForeignKey(
                name: "FK_GatewayCustomers_Creditcards_SelectedCreditcardId",
                table: "GatewayCustomers",
                column: "SelectedCreditcardId",
                principalTable: "Creditcards",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}

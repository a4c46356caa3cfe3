/*
 * Changes the type of Charges.InvoiceId from uuid to integer and removes the extra InvoiceId1
 * column. It also widens two code columns, adds GatewayCustomers.GatewayAccountKey and
 * Attachments.Version, and creates the BiometricConsents table. Up removes InvoiceId1's foreign
 * key, index and column, then replaces InvoiceId, indexes it and links it to Invoices with cascade
 * delete. Down restores a uuid InvoiceId together with a nullable integer InvoiceId1 that has its
 * own index and a non-cascading foreign key. Values in the replaced columns are not carried over
 * in either direction.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.Signer.Site.Migrations.Postgres
{
    /// <inheritdoc />
    public partial class CycleModelUpdate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The foreign key and index on InvoiceId1 are removed explicitly, in dependency order,
            // before the column itself is dropped.
            migrationBuilder.DropForeignKey(
                name: "FK_Charges_Invoices_InvoiceId1",
                table: "Charges");

            migrationBuilder.DropIndex(
                name: "IX_Charges_InvoiceId1",
                table: "Charges");

            migrationBuilder.DropColumn(
                name: "InvoiceId1",
                table: "Charges");

            // Widening varchar(3) to varchar(10) keeps every existing value as it is; only the
            // length limit rises. TypeCode stays non-nullable.
            migrationBuilder.AlterColumn<string>(
                name: "TypeCode",
                table: "Identifiers",
                type: "character varying(10)",
                maxLength: 10,
                nullable: false,
                oldClrType: typeof(string),
                oldType: "character varying(3)",
                oldMaxLength: 3);

            migrationBuilder.AddColumn<string>(
                name: "GatewayAccountKey",
                table: "GatewayCustomers",
                type: "character varying(64)",
                maxLength: 64,
                nullable: true);

            // NotaryTypeCode is widened the same way and stays nullable.
            migrationBuilder.AlterColumn<string>(
                name: "NotaryTypeCode",
                table: "Documents",
                type: "character varying(10)",
                maxLength: 10,
                nullable: true,
                oldClrType: typeof(string),
                oldType: "character varying(3)",
                oldMaxLength: 3,
                oldNullable: true);

            // uuid has no cast to integer: the column of the wrong type is replaced.
            migrationBuilder.DropColumn(
                name: "InvoiceId",
                table: "Charges");

            // The column is non-nullable, so the default 0 is written into every existing Charges
            // row. The old uuid values are gone by this point.
            migrationBuilder.AddColumn<int>(
                name: "InvoiceId",
                table: "Charges",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // Existing attachments start with Version 0.
            migrationBuilder.AddColumn<int>(
                name: "Version",
                table: "Attachments",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // The table has only its primary key. SourceId and AgentId carry no foreign key, so
            // the database does not check that they refer to existing rows. Cpf, UseCaseId,
            // TextHash, SourceTypeCode and all three timestamps are required; the other columns
            // may be NULL.
            migrationBuilder.CreateTable(
                name: "BiometricConsents",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Cpf = table.Column<string>(type: "character varying(11)", maxLength: 11, nullable: false),
                    UseCaseId = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    AnuenteCnpj = table.Column<string>(type: "character varying(14)", maxLength: 14, nullable: true),
                    ConsentId = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true),
                    TextHash = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    SourceTypeCode = table.Column<string>(type: "character varying(3)", maxLength: 3, nullable: false),
                    SourceId = table.Column<Guid>(type: "uuid", nullable: false),
                    IpAddress = table.Column<string>(type: "character varying(45)", maxLength: 45, nullable: true),
                    UserAgent = table.Column<string>(type: "character varying(512)", maxLength: 512, nullable: true),
                    AgentId = table.Column<Guid>(type: "uuid", nullable: true),
                    IsDeleted = table.Column<bool>(type: "boolean", nullable: false),
                    RequestedAtUtc = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    AnsweredAtUtc = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    ExpiresAtUtc = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BiometricConsents", x => x.Id);
                });

            // The foreign key is checked against existing rows when it is added, so every Charges
            // row must by then hold an Id that exists in Invoices. After that, deleting an invoice
            // also deletes its charges.
            migrationBuilder.CreateIndex(
                name: "IX_Charges_InvoiceId",
                table: "Charges",
                column: "InvoiceId");

            migrationBuilder.AddForeignKey(
                name: "FK_Charges_Invoices_InvoiceId",
                table: "Charges",
                column: "InvoiceId",
                principalTable: "Invoices",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops the foreign key first because it uses the index and the column that are
            // removed later in this method.
            migrationBuilder.DropForeignKey(
                name: "FK_Charges_Invoices_InvoiceId",
                table: "Charges");

            migrationBuilder.DropTable(
                name: "BiometricConsents");

            migrationBuilder.DropIndex(
                name: "IX_Charges_InvoiceId",
                table: "Charges");

            migrationBuilder.DropColumn(
                name: "GatewayAccountKey",
                table: "GatewayCustomers");

            migrationBuilder.DropColumn(
                name: "Version",
                table: "Attachments");

            // Narrowing back to varchar(3) is rejected by PostgreSQL if any stored TypeCode, or
            // NotaryTypeCode below, is longer than 3 characters. For example, a 5-character code
            // saved after Up blocks the rollback.
            migrationBuilder.AlterColumn<string>(
                name: "TypeCode",
                table: "Identifiers",
                type: "character varying(3)",
                maxLength: 3,
                nullable: false,
                oldClrType: typeof(string),
                oldType: "character varying(10)",
                oldMaxLength: 10);

            migrationBuilder.AlterColumn<string>(
                name: "NotaryTypeCode",
                table: "Documents",
                type: "character varying(3)",
                maxLength: 3,
                nullable: true,
                oldClrType: typeof(string),
                oldType: "character varying(10)",
                oldMaxLength: 10,
                oldNullable: true);

            // The integer InvoiceId values are discarded, and the column comes back as a
            // non-nullable uuid.
            migrationBuilder.DropColumn(
                name: "InvoiceId",
                table: "Charges");

            migrationBuilder.AddColumn<Guid>(
                name: "InvoiceId",
                table: "Charges",
                type: "uuid",
                nullable: false,
                defaultValue: Guid.Empty);

            // InvoiceId1 is nullable, so existing charges get NULL. Its foreign key has no
            // onDelete, so it uses NoAction and deleting an invoice that is still referenced is
            // rejected.
            migrationBuilder.AddColumn<int>(
                name: "InvoiceId1",
                table: "Charges",
                type: "integer",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_Charges_InvoiceId1",
                table: "Charges",
                column: "InvoiceId1");

            migrationBuilder.AddForeignKey(
                name: "FK_Charges_Invoices_InvoiceId1",
                table: "Charges",
                column: "InvoiceId1",
                principalTable: "Invoices",
                principalColumn: "Id");
        }
    }
}

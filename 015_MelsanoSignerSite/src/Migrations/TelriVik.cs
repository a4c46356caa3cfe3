/*
 * Entity Framework Core migration that adds allow-flags for Telrivik signatures and a
 * SignerTelrivikSessions table linked to agents and flow actions. Up adds the three flag columns,
 * then creates the table with its keys and indexes. Down undoes these steps in reverse order, so
 * running it after Up restores the earlier schema but discards any data held in the new table and
 * columns.
 */
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using System;

#nullable disable

namespace Melsano.Signer.Site.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260318174257_TelriVik")]
    public partial class TelriVik : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, existing SecurityContexts rows need a value; the
            // default of false fills them in as the column is added.
            migrationBuilder.AddColumn<bool>(
                name: "AllowTelrivikSignature",
                table: "SecurityContexts",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // This column is nullable and has no default, so existing FlowActions rows get NULL
            // rather than false.
            migrationBuilder.AddColumn<bool>(
                name: "AllowTelrivikSignature",
                table: "FlowActions",
                type: "bit",
                nullable: true);

            // This is a separate nullable column on the same table, so a FlowActions row carries
            // both flags independently.
            migrationBuilder.AddColumn<bool>(
                name: "Signer_AllowTelrivikSignature",
                table: "FlowActions",
                type: "bit",
                nullable: true);

            // SignatureStatus is limited to a single character by nvarchar(1), and
            // SignatureDatetime is required, while the audit timestamps may be NULL.
            migrationBuilder.CreateTable(
                name: "SignerTelrivikSessions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Code = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    UserId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    FlowActionId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    SignatureStatus = table.Column<string>(type: "nvarchar(1)", maxLength: 1, nullable: false),
                    SignatureDatetime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SignerTelrivikSessions", x => x.Id);
                    // With NoAction, the database rejects deleting an agent that still has
                    // sessions instead of removing those sessions.
                    table.ForeignKey(
                        name: "FK_SignerTelrivikSessions_Agents_UserId",
                        column: x => x.UserId,
                        principalTable: "Agents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.NoAction);
                    // With Cascade, deleting a flow action deletes its sessions too.
                    table.ForeignKey(
                        name: "FK_SignerTelrivikSessions_FlowActions_FlowActionId",
                        column: x => x.FlowActionId,
                        principalTable: "FlowActions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The unique index makes the database reject a second session with the same Code.
            migrationBuilder.CreateIndex(
                name: "IX_SignerTelrivikSessions_Code",
                table: "SignerTelrivikSessions",
                column: "Code",
                unique: true);

            // These indexes on the foreign-key columns speed lookups of sessions by flow action or
            // user and the checks run when a referenced row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_SignerTelrivikSessions_FlowActionId",
                table: "SignerTelrivikSessions",
                column: "FlowActionId");

            migrationBuilder.CreateIndex(
                name: "IX_SignerTelrivikSessions_UserId",
                table: "SignerTelrivikSessions",
                column: "UserId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its indexes and foreign keys, so no separate
            // DropIndex or DropForeignKey calls are needed.
            migrationBuilder.DropTable(
                name: "SignerTelrivikSessions");

            migrationBuilder.DropColumn(
                name: "AllowTelrivikSignature",
                table: "SecurityContexts");

            migrationBuilder.DropColumn(
                name: "AllowTelrivikSignature",
                table: "FlowActions");

            migrationBuilder.DropColumn(
                name: "Signer_AllowTelrivikSignature",
                table: "FlowActions");
        }
    }
}

/*
 * Adds a nullable CancellationDateUtc column to SignerTelrivikSessions and replaces its
 * FlowActionId index with a composite FlowActionId and StatusCode index; Down undoes each step in
 * reverse order.
 */
using System;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.Signer.Site.Migrations
{
    /// <inheritdoc />
    public partial class TelriVikSessionCancellation : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_SignerTelrivikSessions_FlowActionId",
                table: "SignerTelrivikSessions");

            // Nullable, so existing rows get NULL and need no default value.
            migrationBuilder.AddColumn<DateTime>(
                name: "CancellationDateUtc",
                table: "SignerTelrivikSessions",
                type: "datetime2",
                nullable: true);

            // FlowActionId is the leading column, so lookups by FlowActionId alone can still use
            // this index.
            migrationBuilder.CreateIndex(
                name: "IX_SignerTelrivikSessions_FlowActionId_StatusCode",
                table: "SignerTelrivikSessions",
                columns: new[] { "FlowActionId", "StatusCode" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_SignerTelrivikSessions_FlowActionId_StatusCode",
                table: "SignerTelrivikSessions");

            // Any recorded cancellation dates are lost when rolling back.
            migrationBuilder.DropColumn(
                name: "CancellationDateUtc",
                table: "SignerTelrivikSessions");

            // Restores the single-column index that Up dropped.
            migrationBuilder.CreateIndex(
                name: "IX_SignerTelrivikSessions_FlowActionId",
                table: "SignerTelrivikSessions",
                column: "FlowActionId");
        }
    }
}

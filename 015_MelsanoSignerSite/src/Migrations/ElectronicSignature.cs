/*
 * Up adds a nullable thumbprint column, capped at 44 characters, to SignRuleUsers and FlowActions.
 * It also creates a table of authentication codes, each tied to one flow action and one user, and
 * indexes that table. Down undoes these steps in reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.Signer.Site.Migrations
{
    public partial class ElectronicSignature : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "SigningCertificateThumbprint",
                table: "SignRuleUsers",
                maxLength: 44,
                nullable: true);

            // FlowActions is the shared table for every FlowAction subtype, and the Signer subtype
            // maps its SigningCertificateThumbprint here. The column is nullable, so existing rows
            // and other subtypes need no value.
            migrationBuilder.AddColumn<string>(
                name: "SigningCertificateThumbprint",
                table: "FlowActions",
                maxLength: 44,
                nullable: true);

            migrationBuilder.CreateTable(
                name: "ElectronicSignatureAuthenticationCodes",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    FlowActionId = table.Column<Guid>(nullable: false),
                    UserId = table.Column<Guid>(nullable: false),
                    Code = table.Column<string>(nullable: true),
                    NumberOfAttempts = table.Column<int>(nullable: false),
                    NumberOfSmsSent = table.Column<int>(nullable: false),
                    ExpirationDateUtc = table.Column<DateTime>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ElectronicSignatureAuthenticationCodes", x => x.Id);
                    // Cascade means deleting a flow action also deletes its authentication codes.
                    table.ForeignKey(
                        name: "FK_ElectronicSignatureAuthenticationCodes_FlowActions_FlowActionId",
                        column: x => x.FlowActionId,
                        principalTable: "FlowActions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Agents holds users, since User derives from Agent. Restrict blocks deleting
                    // a user who still has codes until those codes are removed.
                    table.ForeignKey(
                        name: "FK_ElectronicSignatureAuthenticationCodes_Agents_UserId",
                        column: x => x.UserId,
                        principalTable: "Agents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateIndex(
                name: "IX_ElectronicSignatureAuthenticationCodes_FlowActionId",
                table: "ElectronicSignatureAuthenticationCodes",
                column: "FlowActionId");

            // The index orders by UserId and then FlowActionId. It is not unique, so one user may
            // hold several codes for the same flow action.
            migrationBuilder.CreateIndex(
                name: "IX_ElectronicSignatureAuthenticationCodes_UserId_FlowActionId",
                table: "ElectronicSignatureAuthenticationCodes",
                columns: new[] { "UserId", "FlowActionId" });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its keys and indexes, so they need no separate
            // drops.
            migrationBuilder.DropTable(
                name: "ElectronicSignatureAuthenticationCodes");

            migrationBuilder.DropColumn(
                name: "SigningCertificateThumbprint",
                table: "SignRuleUsers");

            migrationBuilder.DropColumn(
                name: "SigningCertificateThumbprint",
                table: "FlowActions");
        }
    }
}

/*
 * Adds four nullable columns, which existing rows receive as NULL. Down drops the same columns and
 * discards any values stored in them.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.Signer.Site.Migrations.Postgres
{
    /// <inheritdoc />
    public partial class SessionModelUpdate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "DatavalidReferenceId",
                table: "ElectronicSignatureBioSessions",
                type: "character varying(100)",
                maxLength: 100,
                nullable: true);

            // DocumentId is a plain uuid with no foreign key or index, so the database does not
            // check that it names an existing document.
            migrationBuilder.AddColumn<Guid>(
                name: "DocumentId",
                table: "ElectronicSignatureBioSessions",
                type: "uuid",
                nullable: true);

            // DocumentsJson is unbounded text rather than json or jsonb, so the database checks
            // neither its length nor whether it holds valid JSON.
            migrationBuilder.AddColumn<string>(
                name: "DocumentsJson",
                table: "DocumentBatches",
                type: "text",
                nullable: true);

            // ActionUserSocialName holds at most 200 characters.
            migrationBuilder.AddColumn<string>(
                name: "ActionUserSocialName",
                table: "ApproverRuleUsers",
                type: "character varying(200)",
                maxLength: 200,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "DatavalidReferenceId",
                table: "ElectronicSignatureBioSessions");

            migrationBuilder.DropColumn(
                name: "DocumentId",
                table: "ElectronicSignatureBioSessions");

            migrationBuilder.DropColumn(
                name: "DocumentsJson",
                table: "DocumentBatches");

            migrationBuilder.DropColumn(
                name: "ActionUserSocialName",
                table: "ApproverRuleUsers");
        }
    }
}

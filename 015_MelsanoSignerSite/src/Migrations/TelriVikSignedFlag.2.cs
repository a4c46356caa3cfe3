/*
 * Adds a boolean SignedViaTelrivik column to the SignRuleUsers and FlowActions tables, and on
 * rollback drops both columns again.
 */
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.Signer.Site.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260807150334_TelriVikSignedFlag")]
    public partial class TelriVikSignedFlag : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Non-nullable with a default, so rows already in SignRuleUsers are filled with false
            // when the column is added.
            migrationBuilder.AddColumn<bool>(
                name: "SignedViaTelrivik",
                table: "SignRuleUsers",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // Nullable with no default, so rows already in FlowActions get NULL rather than false,
            // and code reading this column must handle three states.
            migrationBuilder.AddColumn<bool>(
                name: "SignedViaTelrivik",
                table: "FlowActions",
                type: "bit",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards every stored flag value, so rolling back and
            // re-applying resets SignRuleUsers to false and FlowActions to NULL.
            migrationBuilder.DropColumn(
                name: "SignedViaTelrivik",
                table: "SignRuleUsers");

            migrationBuilder.DropColumn(
                name: "SignedViaTelrivik",
                table: "FlowActions");
        }
    }
}

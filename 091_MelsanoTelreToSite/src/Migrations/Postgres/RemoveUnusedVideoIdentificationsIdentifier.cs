/*
 * Migration for the Postgres context that removes the Identifier column and its composite index
 * from the BioSessions table; Down adds both back.
 */
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    /// <inheritdoc />
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20260423170558_RemoveUnusedVideoIdentificationsIdentifier")]
    public partial class RemoveUnusedVideoIdentificationsIdentifier : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The composite index covers Identifier, so it is removed before the column it depends
            // on.
            migrationBuilder.DropIndex(
                name: "IX_BioSessions_SubscriptionId_Identifier",
                table: "BioSessions");

            migrationBuilder.DropColumn(
                name: "Identifier",
                table: "BioSessions");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The column comes back nullable, so existing rows get null; values lost in Up are not
            // restored.
            migrationBuilder.AddColumn<string>(
                name: "Identifier",
                table: "BioSessions",
                type: "character varying(200)",
                maxLength: 200,
                nullable: true);

            // This runs after the column is re-added because the index references it; with no
            // unique flag it is a plain index.
            migrationBuilder.CreateIndex(
                name: "IX_BioSessions_SubscriptionId_Identifier",
                table: "BioSessions",
                columns: new[] { "SubscriptionId", "Identifier" });
        }
    }
}

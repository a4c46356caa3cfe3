/*
 * Runs an EF Core schema change for SQL Server: Up drops the composite index on BioSessions
 * (SubscriptionId, Identifier) and then the Identifier column, and Down adds both back in the
 * reverse order.
 */
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20260423170534_RemoveUnusedVideoIdentificationsIdentifier")]
    public partial class RemoveUnusedVideoIdentificationsIdentifier : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The index goes first because SQL Server will not drop a column that an index still
            // uses.
            migrationBuilder.DropIndex(
                name: "IX_BioSessions_SubscriptionId_Identifier",
                table: "BioSessions");

            // Any stored Identifier values are lost here, and Down cannot bring them back.
            migrationBuilder.DropColumn(
                name: "Identifier",
                table: "BioSessions");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The column is added back as nullable, so existing rows get NULL and need no default.
            migrationBuilder.AddColumn<string>(
                name: "Identifier",
                table: "BioSessions",
                type: "nvarchar(200)",
                maxLength: 200,
                nullable: true);

            // The index is created only after the column exists, which reverses the order used in
            // Up.
            migrationBuilder.CreateIndex(
                name: "IX_BioSessions_SubscriptionId_Identifier",
                table: "BioSessions",
                columns: new[] { "SubscriptionId", "Identifier" });
        }
    }
}

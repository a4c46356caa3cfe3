/*
 * Rolls back this migration's schema changes by dropping the ElectronicSignaturePixAuthentications
 * table and removing the RequireDatavalid and RequirePix columns from DocumentBatches.
 */
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.Signer.Site.Migrations
{
    public partial class PixAuthentication : Migration
    {
        /// <summary>
        /// EF Core runs this when the database is reverted past this migration, and any data stored
        /// in the dropped table and columns is lost.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "ElectronicSignaturePixAuthentications");

            migrationBuilder.DropColumn(
                name: "RequireDatavalid",
                table: "DocumentBatches");

            migrationBuilder.DropColumn(
                name: "RequirePix",
                table: "DocumentBatches");
        }
    }
}

/*
 * Adds a nullable boolean DisableRefusal column to the FlowActions table when the migration is
 * applied, and removes it again when rolled back; the attributes bind it to AppDbContext and give
 * the identifier that orders it among migrations.
 */
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.Signer.Site.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260908145517_FlowActionDisableRefusal")]
    public partial class FlowActionDisableRefusal : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable, existing rows receive NULL, so no default value is needed.
            migrationBuilder.AddColumn<bool>(
                name: "DisableRefusal",
                table: "FlowActions",
                type: "bit",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any values stored in it, so a rollback loses them.
            migrationBuilder.DropColumn(
                name: "DisableRefusal",
                table: "FlowActions");
        }
    }
}

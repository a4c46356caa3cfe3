/*
 * Entity Framework Core migration that adds a nullable boolean RequireIdScan column to
 * DocumentBatches in Up and removes it in Down.
 */
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.Signer.Site.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20241206183532_BatchIdScan")]
    public partial class BatchIdScan : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable, existing batch rows receive NULL and no default
            // value is needed.
            migrationBuilder.AddColumn<bool>(
                name: "RequireIdScan",
                table: "DocumentBatches",
                type: "bit",
                nullable: true);

        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverses Up, and any RequireIdScan values stored since then are lost.
            migrationBuilder.DropColumn(
                name: "RequireIdScan",
                table: "DocumentBatches");

        }
    }
}

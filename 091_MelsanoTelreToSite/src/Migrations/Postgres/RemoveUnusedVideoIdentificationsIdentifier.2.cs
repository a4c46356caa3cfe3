/*
 * EF Core migration for the Postgres context that removes the Identifier column from the
 * VideoIdentifications table and adds it back on rollback.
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
            // Dropping the column discards every stored value, and Down cannot bring them back.
            migrationBuilder.DropColumn(
                name: "Identifier",
                table: "VideoIdentifications");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so existing rows need a default; every restored row
            // reads 0, not its former value.
            migrationBuilder.AddColumn<int>(
                name: "Identifier",
                table: "VideoIdentifications",
                type: "integer",
                nullable: false,
                defaultValue: 0);
        }
    }
}

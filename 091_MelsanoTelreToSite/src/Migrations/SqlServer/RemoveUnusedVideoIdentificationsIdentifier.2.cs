/*
 * An Entity Framework Core migration for the SQL Server context: Up drops the Identifier column
 * from the VideoIdentifications table, and Down adds it back.
 */
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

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
            // Dropping the column discards every value stored in it.
            migrationBuilder.DropColumn(
                name: "Identifier",
                table: "VideoIdentifications");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The column comes back as nullable nvarchar(max), so rows that already exist hold
            // null rather than their former values.
            migrationBuilder.AddColumn<string>(
                name: "Identifier",
                table: "VideoIdentifications",
                type: "nvarchar(max)",
                nullable: true);
        }
    }
}

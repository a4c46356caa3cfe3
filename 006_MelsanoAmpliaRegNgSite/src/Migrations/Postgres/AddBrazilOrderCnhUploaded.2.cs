/*
 * An Entity Framework Core migration for PostgreSQL that adds a required boolean CnhUploaded
 * column to the BrazilOrder table in Up and removes it again in Down.
 */
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    /// <inheritdoc />
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20260401163614_AddBrazilOrderCnhUploaded")]
    public partial class AddBrazilOrderCnhUploaded : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default of false lets existing BrazilOrder rows be filled in when the
            // non-nullable column is added.
            migrationBuilder.AddColumn<bool>(
                name: "CnhUploaded",
                table: "BrazilOrder",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored CnhUploaded value, and running Up again
            // sets false in all rows.
            migrationBuilder.DropColumn(
                name: "CnhUploaded",
                table: "BrazilOrder");
        }
    }
}

/*
 * Adds a nullable integer AuthenticationMatchLevel column to the BioSessions table of the Postgres
 * context, and Down removes it again, so the two steps mirror each other for rollback.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    /// <inheritdoc />
    [DbContext(typeof(Melsano.TelreTo.Site.Entities.PostgresDbContext))]
    [Migration("20260928202833_AddAuthenticationMatchLevel")]
    public partial class AddAuthenticationMatchLevel : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing BioSessions rows need no default value and
            // simply hold NULL.
            migrationBuilder.AddColumn<int>(
                name: "AuthenticationMatchLevel",
                table: "BioSessions",
                type: "integer",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any stored match levels; running Up again restores the
            // column but not the data.
            migrationBuilder.DropColumn(
                name: "AuthenticationMatchLevel",
                table: "BioSessions");
        }
    }
}

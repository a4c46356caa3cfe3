/*
 * Adds a nullable integer AuthenticationMatchLevel column to the BioSessions table when the
 * migration is applied, and removes it when the migration is reverted.
 */
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.SqlServer {
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20260928202812_AddAuthenticationMatchLevel")]
    public partial class AddAuthenticationMatchLevel : Migration {

        protected override void Up(MigrationBuilder migrationBuilder) {
            // Nullable, so rows already in BioSessions get null and need no default value.
            migrationBuilder.AddColumn<int>(
                name: "AuthenticationMatchLevel",
                table: "BioSessions",
                type: "int",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder) {
            // Dropping the column discards any match levels stored in it.
            migrationBuilder.DropColumn(
                name: "AuthenticationMatchLevel",
                table: "BioSessions");
        }

    }
}

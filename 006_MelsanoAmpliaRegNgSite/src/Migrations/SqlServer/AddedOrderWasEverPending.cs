/*
 * EF Core migration for the SQL Server context: Up adds a required bit column WasEverPending to
 * Orders, and Down drops it.
 */
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable
namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer {
    [global::Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(Melsano.AmpliaRegNg.Site.Entities.SqlServerDbContext))]
    [global::Microsoft.EntityFrameworkCore.Migrations.MigrationAttribute("20251024145055_AddedOrderWasEverPending")]
    public partial class AddedOrderWasEverPending : Migration {
        protected override void Up(MigrationBuilder migrationBuilder) {
            // Existing rows get false, since a non-nullable column needs a value for every row
            // already present.
            migrationBuilder.AddColumn<bool>(
                name: "WasEverPending",
                table: "Orders",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }
        protected override void Down(MigrationBuilder migrationBuilder) {
            // Stored flags are lost, and reapplying Up resets them all to false.
            migrationBuilder.DropColumn(
                name: "WasEverPending",
                table: "Orders");
        }
    }
}

/*
 * Entity Framework Core migration for SQL Server that drops two text columns from the
 * FaceTecServer20Validations table when applied, and re-adds them as nullable nvarchar(max)
 * columns when rolled back.
 */
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20260615142155_UpdatedFaceTecToV10")]
    public partial class UpdatedFaceTecToV10 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping a column discards its stored values, and nothing here copies them elsewhere
            // first.
            migrationBuilder.DropColumn(
                name: "FinalServerTokenZoomOut",
                table: "FaceTecServer20Validations");

            migrationBuilder.DropColumn(
                name: "FinalZoomIn",
                table: "FaceTecServer20Validations");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The columns come back nullable so existing rows can take them without a default, and
            // every row reads null after rollback because the dropped data is not restored.
            migrationBuilder.AddColumn<string>(
                name: "FinalServerTokenZoomOut",
                table: "FaceTecServer20Validations",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "FinalZoomIn",
                table: "FaceTecServer20Validations",
                type: "nvarchar(max)",
                nullable: true);
        }
    }
}

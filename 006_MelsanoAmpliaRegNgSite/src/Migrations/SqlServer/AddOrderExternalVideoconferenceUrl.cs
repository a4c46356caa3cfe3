/*
 * Adds a nullable ExternalVideoconferenceUrl text column to the Orders table of the SQL Server
 * context when applied, and removes it again when reverted. The attributes bind this migration to
 * SqlServerDbContext under its timestamped id.
 */
namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    using Melsano.AmpliaRegNg.Site.Entities;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Migrations;

    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20261013152905_AddOrderExternalVideoconferenceUrl")]
    public partial class AddOrderExternalVideoconferenceUrl : Migration
    {
        #region protected override void Up(MigrationBuilder migrationBuilder)
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable so existing order rows simply get NULL and need no default value; values
            // are capped at 4000 characters.
            migrationBuilder.AddColumn<string>(
                name: "ExternalVideoconferenceUrl",
                table: "Orders",
                maxLength: 4000,
                nullable: true);
        }
        #endregion

        #region protected override void Down(MigrationBuilder migrationBuilder)
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any URLs already stored in it.
            migrationBuilder.DropColumn(
                name: "ExternalVideoconferenceUrl",
                table: "Orders");
        }
        #endregion
    }
}

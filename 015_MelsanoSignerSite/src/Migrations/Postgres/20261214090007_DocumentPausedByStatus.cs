/*
 * Removes the Documents.IsPaused flag that SiteModelUpdate added. Down recreates it as
 * non-nullable with a false default, so every document comes back unpaused whatever it held
 * before.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.Signer.Site.Migrations.Postgres
{
    /// <inheritdoc />
    public partial class DocumentPausedByStatus : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "IsPaused",
                table: "Documents");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<bool>(
                name: "IsPaused",
                table: "Documents",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }
    }
}

/*
 * Adds two nullable text columns to NotificationProviderEntries. Existing entries start with NULL
 * in both, and Down drops both columns along with their contents.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.Signer.Site.Migrations.Postgres
{
    /// <inheritdoc />
    public partial class NotificationProviderSettings : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both columns are unbounded text, so the database imposes no length or format on
            // them. SettingsJson in particular is not checked as JSON.
            migrationBuilder.AddColumn<string>(
                name: "ProtectedSecrets",
                table: "NotificationProviderEntries",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "SettingsJson",
                table: "NotificationProviderEntries",
                type: "text",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "ProtectedSecrets",
                table: "NotificationProviderEntries");

            migrationBuilder.DropColumn(
                name: "SettingsJson",
                table: "NotificationProviderEntries");
        }
    }
}

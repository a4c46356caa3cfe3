/*
 * Schema migration for the NotificationProviderTypeConfigs table: Up adds a required bit flag and
 * an optional text column, and Down drops both again. The attributes bind it to AppDbContext and
 * give the id that orders it among the other migrations.
 */
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.Signer.Site.Migrations
{
    /// <summary>
    /// Migration: adiciona UsaUiProprio e UrlBaseUi em NotificationProviderTypeConfigs.
    /// </summary>
    [DbContext(typeof(AppDbContext))]
    [Migration("20261118133041_NotificationProviderUiConfiguration")]
    public partial class NotificationProviderUiConfiguration : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is NOT NULL, so the default of false fills rows that already exist, and
            // adding it to a filled table works.
            migrationBuilder.AddColumn<bool>(
                name: "UsaUiProprio",
                table: "NotificationProviderTypeConfigs",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // Nullable, so rows that already exist get null and need no default.
            migrationBuilder.AddColumn<string>(
                name: "UrlBaseUi",
                table: "NotificationProviderTypeConfigs",
                type: "nvarchar(max)",
                nullable: true);
        }

        /// <summary>
        /// Dropping the columns discards any values stored in them, so they are gone after
        /// rollback.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "UsaUiProprio",
                table: "NotificationProviderTypeConfigs");

            migrationBuilder.DropColumn(
                name: "UrlBaseUi",
                table: "NotificationProviderTypeConfigs");
        }
    }
}

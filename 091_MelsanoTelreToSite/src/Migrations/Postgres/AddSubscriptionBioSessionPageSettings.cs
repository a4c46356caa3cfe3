#nullable disable
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    using Entities;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    [DbContext(typeof(PostgresDbContext))]
    [Migration("20260429201545_AddSubscriptionBioSessionPageSettings")]
    public partial class AddSubscriptionBioSessionPageSettings : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column deletes every stored flag value, and nothing here copies them
            // into the new JSON column, so the logo setting is lost when this migration is
            // applied.
            migrationBuilder.DropColumn(
                name: "ShowLogoInBioSession",
                table: "Subscriptions");

            // Nullable so existing rows get null rather than a default.
            migrationBuilder.AddColumn<string>(
                name: "BioSessionPageSettingsJson",
                table: "Subscriptions",
                type: "text",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "BioSessionPageSettingsJson",
                table: "Subscriptions");

            // Restored as nullable with no default, so reverting leaves every row null instead of
            // its earlier value.
            migrationBuilder.AddColumn<bool>(
                name: "ShowLogoInBioSession",
                table: "Subscriptions",
                type: "boolean",
                nullable: true);
        }
    }
}

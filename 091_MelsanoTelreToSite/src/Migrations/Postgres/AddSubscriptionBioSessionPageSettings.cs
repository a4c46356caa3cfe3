/*
 * Replaces the nullable boolean ShowLogoInBioSession column on Subscriptions with a nullable text
 * column holding JSON page settings. Up adds the new column, copies each flag into it, then drops
 * the old one. Down drops the JSON column and re-adds the boolean column with every row null.
 */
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
            // Must run before the UPDATE, which writes into this column; being nullable, existing
            // rows need no default.
            migrationBuilder.AddColumn<string>(
                name: "BioSessionPageSettingsJson",
                table: "Subscriptions",
                type: "text",
                nullable: true);

            // Each stored flag is copied into the new JSON settings as ShowLogo before its column
            // is dropped; rows without a flag keep null, and so the configured page settings.
            migrationBuilder.Sql(@"
                UPDATE ""Subscriptions""
                SET ""BioSessionPageSettingsJson"" = '{""ShowLogo"":' || ""ShowLogoInBioSession""::text || '}'
                WHERE ""ShowLogoInBioSession"" IS NOT NULL;
            ");

            // Dropped only after the copy, since the UPDATE reads this column; a true flag has
            // become {"ShowLogo":true}.
            migrationBuilder.DropColumn(
                name: "ShowLogoInBioSession",
                table: "Subscriptions");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Discards all JSON settings, including any ShowLogo copied in by Up.
            migrationBuilder.DropColumn(
                name: "BioSessionPageSettingsJson",
                table: "Subscriptions");

            // Nothing is copied back from the JSON, so earlier flag values are lost after Down.
            migrationBuilder.AddColumn<bool>(
                name: "ShowLogoInBioSession",
                table: "Subscriptions",
                type: "boolean",
                nullable: true);
        }
    }
}

/*
 * Moves the nullable ShowLogoInBioSession bit on Subscriptions into a nullable JSON text column,
 * BioSessionPageSettingsJson. Up must add the new column, copy the flags with SQL, then drop the
 * old column, in that order. Down restores only the schema.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Melsano.TelreTo.Site.Entities;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.SqlServer
{
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20260429201519_AddSubscriptionBioSessionPageSettings")]
    public partial class AddSubscriptionBioSessionPageSettings : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows stay valid before the UPDATE fills them.
            migrationBuilder.AddColumn<string>(
                name: "BioSessionPageSettingsJson",
                table: "Subscriptions",
                type: "nvarchar(max)",
                nullable: true);

            // Each stored flag is copied into the new JSON settings as ShowLogo before its column
            // is dropped; rows without a flag keep NULL, and so the configured page settings.
            migrationBuilder.Sql(@"
                UPDATE Subscriptions
                SET BioSessionPageSettingsJson = CASE WHEN ShowLogoInBioSession = 1 THEN N'{""ShowLogo"":true}' ELSE N'{""ShowLogo"":false}' END
                WHERE ShowLogoInBioSession IS NOT NULL;
            ");

            // Dropped only after the UPDATE has read it; dropping it earlier would lose every
            // stored flag.
            migrationBuilder.DropColumn(
                name: "ShowLogoInBioSession",
                table: "Subscriptions");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any stored page settings, ShowLogo included, are discarded here.
            migrationBuilder.DropColumn(
                name: "BioSessionPageSettingsJson",
                table: "Subscriptions");

            // The flag comes back NULL for every row, since the JSON was dropped above.
            migrationBuilder.AddColumn<bool>(
                name: "ShowLogoInBioSession",
                table: "Subscriptions",
                type: "bit",
                nullable: true);
        }
    }
}

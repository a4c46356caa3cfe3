/*
 * Adds a nullable text column BioSession_RequestedLocation to the Operation table, and Down
 * removes it. Both directions also drop the Cities and Countries primary keys and recreate them
 * with identical names and columns.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20260605190857_AddBioSessionGeolocationCapture")]
    public partial class AddBioSessionGeolocationCapture : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Cities stays without a key until the AddPrimaryKey calls at the end of Up restore
            // it.
            migrationBuilder.DropPrimaryKey(
                name: "PK_Cities",
                table: "Cities");

            migrationBuilder.DropPrimaryKey(
                name: "PK_Countries",
                table: "Countries");

            // Nullable, so existing Operation rows get NULL and no default is needed.
            migrationBuilder.AddColumn<string>(
                name: "BioSession_RequestedLocation",
                table: "Operation",
                type: "text",
                nullable: true);

            // Cities is keyed by the pair Code and CountryCode, and Countries by SystemCode alone.
            migrationBuilder.AddPrimaryKey(
                name: "PK_Cities",
                table: "Cities",
                columns: new[] { "Code", "CountryCode" });

            migrationBuilder.AddPrimaryKey(
                name: "PK_Countries",
                table: "Countries",
                column: "SystemCode");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropPrimaryKey(
                name: "PK_Cities",
                table: "Cities");

            migrationBuilder.DropPrimaryKey(
                name: "PK_Countries",
                table: "Countries");

            // Dropping the column discards any values stored in it.
            migrationBuilder.DropColumn(
                name: "BioSession_RequestedLocation",
                table: "Operation");

            // These are the same key definitions as in Up, so both directions leave the tables
            // keyed alike.
            migrationBuilder.AddPrimaryKey(
                name: "PK_Cities",
                table: "Cities",
                columns: new[] { "Code", "CountryCode" });

            migrationBuilder.AddPrimaryKey(
                name: "PK_Countries",
                table: "Countries",
                column: "SystemCode");
        }
    }
}

/*
 * Creates the RootConfigurations table in PostgreSQL and seeds it with one row whose two liveness
 * type codes start as null. Down reverses Up by dropping the table.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Melsano.AmpliaRegNg.Site.Entities;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20260525172007_AddRootConfiguration")]
    public partial class AddRootConfiguration : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both code columns are nullable varchar limited to 8 characters, so the seeded row
            // can hold nulls until values are set.
            migrationBuilder.CreateTable(
                name: "RootConfigurations",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    PresentialLivenessTypeCode = table.Column<string>(type: "character varying(8)", maxLength: 8, nullable: true),
                    VideoconferenceLivenessTypeCode = table.Column<string>(type: "character varying(8)", maxLength: 8, nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_RootConfigurations", x => x.Id));

            // The row uses a fixed Guid, so code that looks it up by that key finds the same Id in
            // every database.
            migrationBuilder.InsertData(
                table: "RootConfigurations",
                columns: new[] { "Id", "PresentialLivenessTypeCode", "VideoconferenceLivenessTypeCode" },
                values: new object[] { new Guid("a0000000-0000-0000-0000-000000000001"), null, null });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes the seeded row, so no separate DeleteData step is
            // needed.
            migrationBuilder.DropTable(name: "RootConfigurations");
        }
    }
}

/*
 * Creates a SQL Server table of root settings, each row keyed by a GUID and holding two optional
 * liveness type codes of up to eight characters. It seeds one row with a fixed Id. Down removes
 * the table again.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(Entities.SqlServerDbContext))]
    [Migration("20260525171929_AddRootConfiguration")]
    public partial class AddRootConfiguration : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "RootConfigurations",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    PresentialLivenessTypeCode = table.Column<string>(type: "nvarchar(8)", maxLength: 8, nullable: true),
                    VideoconferenceLivenessTypeCode = table.Column<string>(type: "nvarchar(8)", maxLength: 8, nullable: true)
                },
                constraints: table =>
                {
                    // The key on Id means a second insert of the seeded Id would fail.
                    table.PrimaryKey("PK_RootConfigurations", x => x.Id);
                });

            // Must run after CreateTable; the seeded row leaves both codes null.
            migrationBuilder.InsertData(
                table: "RootConfigurations",
                columns: ["Id", "PresentialLivenessTypeCode", "VideoconferenceLivenessTypeCode"],
                values: [new Guid("A0000000-0000-0000-0000-000000000001"), null, null]);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table removes the seeded row too, so no separate delete is needed.
            migrationBuilder.DropTable(
                name: "RootConfigurations");
        }
    }
}

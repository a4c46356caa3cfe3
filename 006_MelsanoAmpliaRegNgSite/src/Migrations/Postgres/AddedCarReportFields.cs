/*
 * EF Core migration for the Postgres context that adds two nullable columns, a uuid CarReportId on
 * DocumentVersions and a text CarReportNumber on DocumentConfigurations; Down drops the same two
 * columns to undo Up.
 */
using System;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    /// <inheritdoc />
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20251216134916_AddedCarReportFields")]
    public partial class AddedCarReportFields : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows get null and need no default value.
            migrationBuilder.AddColumn<Guid>(
                name: "CarReportId",
                table: "DocumentVersions",
                type: "uuid",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CarReportNumber",
                table: "DocumentConfigurations",
                type: "text",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping loses any stored identifiers; reapplying Up brings the column back empty.
            migrationBuilder.DropColumn(
                name: "CarReportId",
                table: "DocumentVersions");

            migrationBuilder.DropColumn(
                name: "CarReportNumber",
                table: "DocumentConfigurations");
        }
    }
}

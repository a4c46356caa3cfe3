/*
 * Adds four nullable columns for SQL Server and removes them again on rollback: one GUID column on
 * Orders and three length-limited text columns on EventData. Down mirrors Up column for column, so
 * reverting restores the earlier schema but loses any values written to these columns.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(Melsano.AmpliaRegNg.Site.Entities.SqlServerDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20260310151145_AddNorletraPSBioCpfExistsEventData")]
    public partial class AddNorletraPSBioCpfExistsEventData : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing Orders rows simply get NULL and the column can be added
            // without a default value.
            migrationBuilder.AddColumn<Guid>(
                name: "NorletraPSBioCpfExistsDataBlobId",
                table: "Orders",
                type: "uniqueidentifier",
                nullable: true);

            // The maxLength of 500 matches the nvarchar(500) store type, so a longer string is
            // rejected when saved.
            migrationBuilder.AddColumn<string>(
                name: "NorletraPSBioAgencyId",
                table: "EventData",
                type: "nvarchar(500)",
                maxLength: 500,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "NorletraPSBioAgencyType",
                table: "EventData",
                type: "nvarchar(500)",
                maxLength: 500,
                nullable: true);

            // Holds at most two characters, so "AB" fits but "ABC" fails on insert or update.
            migrationBuilder.AddColumn<string>(
                name: "NorletraPSBioSourceCode",
                table: "EventData",
                type: "nvarchar(2)",
                maxLength: 2,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column deletes its stored values, which a later Up cannot bring back.
            migrationBuilder.DropColumn(
                name: "NorletraPSBioCpfExistsDataBlobId",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "NorletraPSBioAgencyId",
                table: "EventData");

            migrationBuilder.DropColumn(
                name: "NorletraPSBioAgencyType",
                table: "EventData");

            migrationBuilder.DropColumn(
                name: "NorletraPSBioSourceCode",
                table: "EventData");
        }
    }
}

/*
 * Reshapes the Postgres schema for FaceTec ID scan data. Up widens the fixed-length failure code
 * on FaceTecSessions from five to eight characters and adds four columns to FaceTecAttempts. Down
 * drops those columns, then narrows the code back to five characters.
 */
#nullable disable

using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    /// <inheritdoc />
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20260718002806_FaceTecIdScanImprovements")]
    public partial class FaceTecIdScanImprovements : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Widening keeps every existing code. Because the column is fixed-length character(n),
            // Postgres pads stored values with trailing spaces up to eight.
            migrationBuilder.AlterColumn<string>(
                name: "IdScanFailureCode",
                table: "FaceTecSessions",
                type: "character(8)",
                fixedLength: true,
                maxLength: 8,
                nullable: false,
                oldClrType: typeof(string),
                oldType: "character(5)",
                oldFixedLength: true,
                oldMaxLength: 5,
                oldNullable: false);

            // Nullable, so attempts that already exist get null rather than an empty JSON text.
            migrationBuilder.AddColumn<string>(
                name: "IdScanDecisionJson",
                table: "FaceTecAttempts",
                type: "text",
                nullable: true);

            // Non-nullable columns added to a table with rows need a default, so every existing
            // attempt reads version 0.
            migrationBuilder.AddColumn<int>(
                name: "IdScanDecisionVersion",
                table: "FaceTecAttempts",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // Variable-length with a three-character cap, so short values are not space-padded
            // like the failure code.
            migrationBuilder.AddColumn<string>(
                name: "IdScanDocumentSideCode",
                table: "FaceTecAttempts",
                type: "character varying(3)",
                maxLength: 3,
                nullable: true);

            // Existing attempts start as not chosen (false), which satisfies the non-null
            // constraint.
            migrationBuilder.AddColumn<bool>(
                name: "IsChosenForIdScan",
                table: "FaceTecAttempts",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these columns discards whatever decision data Up's columns have gathered.
            migrationBuilder.DropColumn(
                name: "IdScanDecisionJson",
                table: "FaceTecAttempts");

            migrationBuilder.DropColumn(
                name: "IdScanDecisionVersion",
                table: "FaceTecAttempts");

            migrationBuilder.DropColumn(
                name: "IdScanDocumentSideCode",
                table: "FaceTecAttempts");

            migrationBuilder.DropColumn(
                name: "IsChosenForIdScan",
                table: "FaceTecAttempts");

            // Returns the code column to character(5).
            migrationBuilder.AlterColumn<string>(
                name: "IdScanFailureCode",
                table: "FaceTecSessions",
                type: "character(5)",
                fixedLength: true,
                maxLength: 5,
                nullable: false,
                oldClrType: typeof(string),
                oldType: "character(8)",
                oldFixedLength: true,
                oldMaxLength: 8,
                oldNullable: false);
        }
    }
}

/*
 * An Entity Framework Core migration for the SQL Server context that widens the fixed-length
 * failure code column on FaceTecSessions and adds four ID-scan columns to FaceTecAttempts. Up
 * applies these schema changes, and Down reverses each one so the schema returns to its prior
 * shape.
 */
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.SqlServer
{
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20260718002734_FaceTecIdScanImprovements")]
    public partial class FaceTecIdScanImprovements : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Widening the fixed-length column from 5 to 8 characters keeps existing codes, and
            // SQL Server pads each stored value with spaces to the new length, so a 5-character
            // code gains 3 trailing spaces.
            migrationBuilder.AlterColumn<string>(
                name: "IdScanFailureCode",
                table: "FaceTecSessions",
                type: "nchar(8)",
                fixedLength: true,
                maxLength: 8,
                oldClrType: typeof(string),
                oldType: "nchar(5)",
                oldFixedLength: true,
                oldMaxLength: 5);

            // Nullable, so existing attempt rows receive NULL and need no default.
            migrationBuilder.AddColumn<string>(
                name: "IdScanDecisionJson",
                table: "FaceTecAttempts",
                type: "nvarchar(max)",
                nullable: true);

            // The column is non-nullable, so the default of 0 is what fills every existing attempt
            // row.
            migrationBuilder.AddColumn<int>(
                name: "IdScanDecisionVersion",
                table: "FaceTecAttempts",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<string>(
                name: "IdScanDocumentSideCode",
                table: "FaceTecAttempts",
                type: "nvarchar(3)",
                maxLength: 3,
                nullable: true);

            // Every existing attempt row starts out not chosen, because false is written into each
            // one when the column is added.
            migrationBuilder.AddColumn<bool>(
                name: "IsChosenForIdScan",
                table: "FaceTecAttempts",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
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

            // Runs after the drops, undoing Up's first step last, and shrinks the column back to 5
            // characters.
            migrationBuilder.AlterColumn<string>(
                name: "IdScanFailureCode",
                table: "FaceTecSessions",
                type: "nchar(5)",
                fixedLength: true,
                maxLength: 5,
                oldClrType: typeof(string),
                oldType: "nchar(8)",
                oldFixedLength: true,
                oldMaxLength: 8);
        }
    }
}

/*
 * Extends the TB_DOCUMENT table with six floating-point columns for a signature sheet's width,
 * height, X and Y position, rotation and scale, and removes them again on rollback. EF Core finds
 * this class through the DbContext and Migration attributes. It runs Up when the database is
 * migrated forward past this migration, and Down when the database is reverted below it.
 */
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.Signer.Site.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261013144611_SignatureSheetBounds")]
    public partial class SignatureSheetBounds : Migration
    {
        /// <summary>
        /// Every column is added as non-nullable with a default of 0.0, so rows already in
        /// TB_DOCUMENT are filled in without a separate update step. After migrating, each existing
        /// document reads width, height, position, rotation and scale as 0.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<double>(
                name: "SIGN_SHEET_WIDTH",
                table: "TB_DOCUMENT",
                type: "float",
                nullable: false,
                defaultValue: 0.0);

            migrationBuilder.AddColumn<double>(
                name: "SIGN_SHEET_HEIGHT",
                table: "TB_DOCUMENT",
                type: "float",
                nullable: false,
                defaultValue: 0.0);

            // Position is kept as two independent columns, X and Y, each with the same 0.0
            // default.
            migrationBuilder.AddColumn<double>(
                name: "SIGN_SHEET_POS_X",
                table: "TB_DOCUMENT",
                type: "float",
                nullable: false,
                defaultValue: 0.0);

            migrationBuilder.AddColumn<double>(
                name: "SIGN_SHEET_POS_Y",
                table: "TB_DOCUMENT",
                type: "float",
                nullable: false,
                defaultValue: 0.0);

            migrationBuilder.AddColumn<double>(
                name: "SIGN_SHEET_ROTATION",
                table: "TB_DOCUMENT",
                type: "float",
                nullable: false,
                defaultValue: 0.0);

            migrationBuilder.AddColumn<double>(
                name: "SIGN_SHEET_SCALE",
                table: "TB_DOCUMENT",
                type: "float",
                nullable: false,
                defaultValue: 0.0);
        }

        /// <summary>
        /// Reverses Up by dropping the same six columns, so any sheet bounds stored since the
        /// migration are discarded.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "SIGN_SHEET_WIDTH",
                table: "TB_DOCUMENT");

            migrationBuilder.DropColumn(
                name: "SIGN_SHEET_HEIGHT",
                table: "TB_DOCUMENT");

            migrationBuilder.DropColumn(
                name: "SIGN_SHEET_POS_X",
                table: "TB_DOCUMENT");

            migrationBuilder.DropColumn(
                name: "SIGN_SHEET_POS_Y",
                table: "TB_DOCUMENT");

            migrationBuilder.DropColumn(
                name: "SIGN_SHEET_ROTATION",
                table: "TB_DOCUMENT");

            migrationBuilder.DropColumn(
                name: "SIGN_SHEET_SCALE",
                table: "TB_DOCUMENT");
        }
    }
}

/*
 * Adds nullable notarization columns: a date, a description of up to 250 characters and a status
 * code of up to 3 characters on both SignRuleUsers and FlowActions, plus a notary type code and an
 * extra-page count on Documents. Because every new column is nullable, existing rows simply get
 * NULL and no default value has to be supplied. Down removes the same eight columns, so Up and
 * Down leave the schema as it was when run in sequence.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using System;

namespace Melsano.Signer.Site.Migrations
{
    public partial class Notarization : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<DateTime>(
                name: "NotarizationDateUtc",
                table: "SignRuleUsers",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "NotarizationDescription",
                table: "SignRuleUsers",
                maxLength: 250,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "NotarizationStatusCode",
                table: "SignRuleUsers",
                maxLength: 3,
                nullable: true);

            // FlowActions stores every flow action subtype in one table, told apart by the
            // discriminator column; these columns map to properties of the Signer subtype, so they
            // have to allow NULL for rows of the other subtypes.
            migrationBuilder.AddColumn<DateTime>(
                name: "NotarizationDateUtc",
                table: "FlowActions",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "NotarizationDescription",
                table: "FlowActions",
                maxLength: 250,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "NotarizationStatusCode",
                table: "FlowActions",
                maxLength: 3,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "NotaryTypeCode",
                table: "Documents",
                maxLength: 3,
                nullable: true);

            // Nullable int, so existing documents get NULL here rather than 0.
            migrationBuilder.AddColumn<int>(
                name: "NumberOfExtraPagesToNotarize",
                table: "Documents",
                nullable: true);
        }

        /// <summary>
        /// Dropping these columns discards any notarization data already stored in them when the
        /// migration is rolled back.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "NotarizationDateUtc",
                table: "SignRuleUsers");

            migrationBuilder.DropColumn(
                name: "NotarizationDescription",
                table: "SignRuleUsers");

            migrationBuilder.DropColumn(
                name: "NotarizationStatusCode",
                table: "SignRuleUsers");

            migrationBuilder.DropColumn(
                name: "NotarizationDateUtc",
                table: "FlowActions");

            migrationBuilder.DropColumn(
                name: "NotarizationDescription",
                table: "FlowActions");

            migrationBuilder.DropColumn(
                name: "NotarizationStatusCode",
                table: "FlowActions");

            migrationBuilder.DropColumn(
                name: "NotaryTypeCode",
                table: "Documents");

            migrationBuilder.DropColumn(
                name: "NumberOfExtraPagesToNotarize",
                table: "Documents");
        }
    }
}

/*
 * Extends the schema for the PostgreSQL context by adding two nullable eight-character text
 * columns to HolderFiles and two nullable validation-result columns to EventData. Down removes
 * exactly those four columns, so rolling back returns the tables to their prior shape.
 */
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    /// <inheritdoc />
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20250730002512_DataValidV4")]
    public partial class DataValidV4 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing HolderFiles rows simply get NULL and no default
            // value is needed.
            migrationBuilder.AddColumn<string>(
                name: "SubtypeCode",
                table: "HolderFiles",
                type: "character varying(8)",
                maxLength: 8,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ValidationTypeCode",
                table: "HolderFiles",
                type: "character varying(8)",
                maxLength: 8,
                nullable: true);

            // PostgreSQL "real" is single-precision, matching the C# float type.
            migrationBuilder.AddColumn<float>(
                name: "QRCodeValidationNameSimilarity",
                table: "EventData",
                type: "real",
                nullable: true);

            // This is nullable, so existing rows read as NULL rather than false.
            migrationBuilder.AddColumn<bool>(
                name: "QRCodeValidationSuccess",
                table: "EventData",
                type: "boolean",
                nullable: true);

        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a column discards any data stored in it. None of the four columns depends
            // on another, so the order of these drops does not matter.
            migrationBuilder.DropColumn(
                name: "SubtypeCode",
                table: "HolderFiles");

            migrationBuilder.DropColumn(
                name: "ValidationTypeCode",
                table: "HolderFiles");

            migrationBuilder.DropColumn(
                name: "QRCodeValidationNameSimilarity",
                table: "EventData");

            migrationBuilder.DropColumn(
                name: "QRCodeValidationSuccess",
                table: "EventData");
        }
    }
}

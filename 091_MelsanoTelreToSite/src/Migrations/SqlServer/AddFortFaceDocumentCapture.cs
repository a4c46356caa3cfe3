/*
 * Entity Framework Core migration that adds document-capture columns: one nullable int on
 * Subscriptions and five columns on FortFaceSessions. Down drops those same six columns, which
 * returns the schema to its state before Up.
 */
using System;
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20260929151027_AddFortFaceDocumentCapture")]
    public partial class AddFortFaceDocumentCapture : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing subscription rows receive NULL and need no
            // backfill.
            migrationBuilder.AddColumn<int>(
                name: "FortFaceDocumentFaceMatchMinMatchLevel",
                table: "Subscriptions",
                type: "int",
                nullable: true);

            // A nullable Guid, so existing session rows are left with NULL here.
            migrationBuilder.AddColumn<Guid>(
                name: "DocumentGroupId",
                table: "FortFaceSessions",
                type: "uniqueidentifier",
                nullable: true);

            // A non-nullable bit column can only be added to a table that already has rows if a
            // default is given; every existing session row gets false.
            migrationBuilder.AddColumn<bool>(
                name: "DocumentImageStored",
                table: "FortFaceSessions",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // Follows the same rule as DocumentImageStored: a non-nullable column whose existing
            // rows are filled with false.
            migrationBuilder.AddColumn<bool>(
                name: "DocumentNotRecognized",
                table: "FortFaceSessions",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // The column holds at most three characters. The matching maxLength keeps the model's
            // limit in line with the database type.
            migrationBuilder.AddColumn<string>(
                name: "DocumentSideCode",
                table: "FortFaceSessions",
                type: "nvarchar(3)",
                maxLength: 3,
                nullable: true);

            // Uses the same three-character nullable shape as DocumentSideCode.
            migrationBuilder.AddColumn<string>(
                name: "RequestedDocumentSideCode",
                table: "FortFaceSessions",
                type: "nvarchar(3)",
                maxLength: 3,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any values written to them after Up ran.
            migrationBuilder.DropColumn(
                name: "FortFaceDocumentFaceMatchMinMatchLevel",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "DocumentGroupId",
                table: "FortFaceSessions");

            migrationBuilder.DropColumn(
                name: "DocumentImageStored",
                table: "FortFaceSessions");

            migrationBuilder.DropColumn(
                name: "DocumentNotRecognized",
                table: "FortFaceSessions");

            migrationBuilder.DropColumn(
                name: "DocumentSideCode",
                table: "FortFaceSessions");

            migrationBuilder.DropColumn(
                name: "RequestedDocumentSideCode",
                table: "FortFaceSessions");
        }
    }
}

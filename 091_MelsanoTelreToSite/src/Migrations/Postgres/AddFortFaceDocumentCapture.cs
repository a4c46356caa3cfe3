/*
 * Migration for the Postgres context that adds document-capture columns. Up adds one nullable
 * integer column to Subscriptions and five columns to FortFaceSessions. Down drops those same six
 * columns.
 */
using System;
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    /// <inheritdoc />
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20260929151055_AddFortFaceDocumentCapture")]
    public partial class AddFortFaceDocumentCapture : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable and has no default, so existing subscription rows get null.
            migrationBuilder.AddColumn<int>(
                name: "FortFaceDocumentFaceMatchMinMatchLevel",
                table: "Subscriptions",
                type: "integer",
                nullable: true);

            // This is a nullable uuid, so existing session rows get null until a value is written.
            migrationBuilder.AddColumn<Guid>(
                name: "DocumentGroupId",
                table: "FortFaceSessions",
                type: "uuid",
                nullable: true);

            // The non-nullable boolean needs a default of false so that existing rows can be
            // filled in. Without it, Postgres would reject adding a NOT NULL column to a table
            // that already has rows.
            migrationBuilder.AddColumn<bool>(
                name: "DocumentImageStored",
                table: "FortFaceSessions",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // This uses the same non-null, default-false pattern as DocumentImageStored.
            migrationBuilder.AddColumn<bool>(
                name: "DocumentNotRecognized",
                table: "FortFaceSessions",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Postgres rejects values longer than three characters for this varchar(3) column. The
            // column is nullable.
            migrationBuilder.AddColumn<string>(
                name: "DocumentSideCode",
                table: "FortFaceSessions",
                type: "character varying(3)",
                maxLength: 3,
                nullable: true);

            // This matches the type and length of DocumentSideCode.
            migrationBuilder.AddColumn<string>(
                name: "RequestedDocumentSideCode",
                table: "FortFaceSessions",
                type: "character varying(3)",
                maxLength: 3,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back drops each added column, and any data stored in it is lost.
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

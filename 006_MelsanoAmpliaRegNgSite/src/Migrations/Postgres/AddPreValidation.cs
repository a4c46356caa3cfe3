/*
 * Extends a PostgreSQL schema through Entity Framework Core: Up adds columns to
 * RootConfigurations, Orders, OrderOtps, Holders, HolderFiles and EventData, fills one of them
 * from existing data, creates the IdentifierEmailAddresses table and adds indexes, while Down
 * reverses it. Up's order matters, because the backfill UPDATE can only run after its target
 * column exists, and the filtered index is built over the backfilled values. Down drops the new
 * table first, then the indexes, then the columns. Data stored in the removed columns and table is
 * lost on rollback.
 */
#pragma warning disable CA1861 // Avoid constant arrays as arguments

using System;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    /// <inheritdoc />
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20260929135208_AddPreValidation")]
    public partial class AddPreValidation : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable with no default, so every existing configuration row gets NULL here.
            migrationBuilder.AddColumn<string>(
                name: "PreValidationLivenessTypeCode",
                table: "RootConfigurations",
                type: "character varying(8)",
                maxLength: 8,
                nullable: true);

            // A NOT NULL column cannot be added to a table that already has rows unless a default
            // is given, so every existing order starts with a count of 0.
            migrationBuilder.AddColumn<int>(
                name: "FaceAuthenticationCount",
                table: "Orders",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // Nullable timestamp with time zone, so existing orders hold NULL until a face
            // authentication date is written.
            migrationBuilder.AddColumn<DateTime>(
                name: "FaceAuthenticationDateUtc",
                table: "Orders",
                type: "timestamp with time zone",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "FaceAuthenticationReleasedCount",
                table: "Orders",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<Guid>(
                name: "FaceAuthenticationSessionId",
                table: "Orders",
                type: "uuid",
                nullable: true);

            // Existing orders start as false rather than NULL, because the column is NOT NULL.
            migrationBuilder.AddColumn<bool>(
                name: "FaceAuthenticationSucceeded",
                table: "Orders",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<Guid>(
                name: "LivenessBioSubjectId",
                table: "Orders",
                type: "uuid",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "LivenessDateUtc",
                table: "Orders",
                type: "timestamp with time zone",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "LivenessReleasedSessionCount",
                table: "Orders",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<bool>(
                name: "PreValidationDocumentCaptured",
                table: "Orders",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<DateTime>(
                name: "PreValidationDocumentDateUtc",
                table: "Orders",
                type: "timestamp with time zone",
                nullable: true);

            // Unlike the captured flags, this boolean is nullable, so existing rows hold NULL
            // rather than false.
            migrationBuilder.AddColumn<bool>(
                name: "PreValidationDocumentFaceMatched",
                table: "Orders",
                type: "boolean",
                nullable: true);

            // Nullable integer, so existing orders have no match level at all rather than a zero
            // level.
            migrationBuilder.AddColumn<int>(
                name: "PreValidationDocumentMatchLevel",
                table: "Orders",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "PreValidationIdCaptureSessionCount",
                table: "Orders",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<Guid>(
                name: "PreValidationIdCaptureSessionId",
                table: "Orders",
                type: "uuid",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "PreValidationPhotoCaptured",
                table: "Orders",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Capped at 200 characters; values longer than that are rejected by PostgreSQL on
            // insert or update.
            migrationBuilder.AddColumn<string>(
                name: "NormalizedDestination",
                table: "OrderOtps",
                type: "character varying(200)",
                maxLength: 200,
                nullable: true);

            // Flagged as a row version, and NOT NULL, so existing OTP rows are filled with an
            // empty byte array as their starting value.
            migrationBuilder.AddColumn<byte[]>(
                name: "RowVersion",
                table: "OrderOtps",
                type: "bytea",
                rowVersion: true,
                nullable: false,
                defaultValue: new byte[0]);

            migrationBuilder.AddColumn<bool>(
                name: "EmailAddressVerified",
                table: "Holders",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Added as nullable so the statement that follows can fill it, and so holders without
            // an alternative address can keep NULL.
            migrationBuilder.AddColumn<string>(
                name: "NormalizedAlternativeEmailAddress",
                table: "Holders",
                type: "character varying(200)",
                maxLength: 200,
                nullable: true);

            migrationBuilder.Sql(@"
				UPDATE ""Holders""
				SET ""NormalizedAlternativeEmailAddress"" = LTRIM(RTRIM(UPPER(""AlternativeEmailAddress"")))
			");

            // Existing holder files get false, because the column is NOT NULL.
            migrationBuilder.AddColumn<bool>(
                name: "FromPreValidation",
                table: "HolderFiles",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Nullable, so existing event data rows hold NULL for both this flag and the match
            // level below.
            migrationBuilder.AddColumn<bool>(
                name: "DocumentFaceMatched",
                table: "EventData",
                type: "boolean",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "DocumentMatchLevel",
                table: "EventData",
                type: "integer",
                nullable: true);

            // EmailAddress allows at most 25 characters, while its normalized form allows 200.
            // Identifier is stored as a timestamp with time zone.
            migrationBuilder.CreateTable(
                name: "IdentifierEmailAddresses",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Identifier = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    EmailAddress = table.Column<string>(type: "character varying(25)", maxLength: 25, nullable: false),
                    NormalizedEmailAddress = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false)
                },
                constraints: table =>
                {
                    // No database default is declared for Id, so every insert must supply the Guid
                    // itself.
                    table.PrimaryKey("PK_IdentifierEmailAddresses", x => x.Id);
                });

            // Writes NULL to the new column on the configuration row with this key. Because that
            // column was just added as nullable, the row already holds NULL. If no row has the
            // key, the UPDATE changes nothing.
            migrationBuilder.UpdateData(
                table: "RootConfigurations",
                keyColumn: "Id",
                keyValue: new Guid("a0000000-0000-0000-0000-000000000001"),
                column: "PreValidationLivenessTypeCode",
                value: null);

            // The filter leaves rows with a NULL alternative address out of the index, so only
            // holders that have one are indexed. The index is created after the backfill above has
            // filled the column.
            migrationBuilder.CreateIndex(
                name: "IX_Holders_NormalizedAlternativeEmailAddress",
                table: "Holders",
                column: "NormalizedAlternativeEmailAddress",
                filter: "\"NormalizedAlternativeEmailAddress\" IS NOT NULL");

            // Indexes NormalizedEmailAddress, a column this migration does not add. The index is
            // not unique, so several holders may share the same normalized address.
            migrationBuilder.CreateIndex(
                name: "IX_Holders_NormalizedEmailAddress",
                table: "Holders",
                column: "NormalizedEmailAddress");

            // Unique on EmailAddress as stored, not on NormalizedEmailAddress. Inserting a second
            // row with identical text fails, but the same address written in different case can
            // still be inserted as a separate row.
            migrationBuilder.CreateIndex(
                name: "IX_IdentifierEmailAddresses_EmailAddress",
                table: "IdentifierEmailAddresses",
                column: "EmailAddress",
                unique: true);

            // Composite index for lookups that filter on the address and the Identifier together.
            // Since EmailAddress alone is unique, each address appears in at most one entry.
            migrationBuilder.CreateIndex(
                name: "IX_IdentifierEmailAddresses_EmailAddress_Identifier",
                table: "IdentifierEmailAddresses",
                columns: ["EmailAddress", "Identifier"]);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its primary key and both of its indexes, so they
            // need no separate DropIndex calls.
            migrationBuilder.DropTable(
                name: "IdentifierEmailAddresses");

            // Indexes are dropped before the columns they cover.
            migrationBuilder.DropIndex(
                name: "IX_Holders_NormalizedAlternativeEmailAddress",
                table: "Holders");

            migrationBuilder.DropIndex(
                name: "IX_Holders_NormalizedEmailAddress",
                table: "Holders");

            // Removing each column discards all values written to it since Up ran.
            migrationBuilder.DropColumn(
                name: "PreValidationLivenessTypeCode",
                table: "RootConfigurations");

            migrationBuilder.DropColumn(
                name: "FaceAuthenticationCount",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "FaceAuthenticationDateUtc",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "FaceAuthenticationReleasedCount",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "FaceAuthenticationSessionId",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "FaceAuthenticationSucceeded",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "LivenessBioSubjectId",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "LivenessDateUtc",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "LivenessReleasedSessionCount",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "PreValidationDocumentCaptured",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "PreValidationDocumentDateUtc",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "PreValidationDocumentFaceMatched",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "PreValidationDocumentMatchLevel",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "PreValidationIdCaptureSessionCount",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "PreValidationIdCaptureSessionId",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "PreValidationPhotoCaptured",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "NormalizedDestination",
                table: "OrderOtps");

            // Removing the row version column also discards the stored row version values for
            // every OTP row.
            migrationBuilder.DropColumn(
                name: "RowVersion",
                table: "OrderOtps");

            migrationBuilder.DropColumn(
                name: "EmailAddressVerified",
                table: "Holders");

            // This also discards the normalized values that Up's UPDATE backfilled.
            // AlternativeEmailAddress itself is left untouched.
            migrationBuilder.DropColumn(
                name: "NormalizedAlternativeEmailAddress",
                table: "Holders");

            migrationBuilder.DropColumn(
                name: "FromPreValidation",
                table: "HolderFiles");

            migrationBuilder.DropColumn(
                name: "DocumentFaceMatched",
                table: "EventData");

            // EventData is the last table Down touches.
            migrationBuilder.DropColumn(
                name: "DocumentMatchLevel",
                table: "EventData");
        }
    }
}

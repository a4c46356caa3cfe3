/*
 * Extends the PostgreSQL schema for face identity verification. It adds nullable threshold and
 * provider columns to Subscriptions, a rank and a prepared-image reference to FortFaceSessions,
 * provider and result codes to BioSessions, and content digest and length columns to
 * BioSessionDataBlobs. It also creates DatavalidSessions, which is tied to BioSessions,
 * Transactions and BioSessionDataBlobs. Each table or column is created before the indexes and
 * foreign keys that use it.
 */
using System;
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.Postgres;

/// <inheritdoc />
[DbContext(typeof(PostgresDbContext))]
[Migration("20251001205408_FaceIdentityVerifications")]
public partial class FaceIdentityVerifications : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Every column this migration adds to an existing table is nullable and has no default, so
        // existing rows receive NULL and the ALTER succeeds on populated tables.
        migrationBuilder.AddColumn<float>(
            name: "DatavalidGoodMatchMinLevel",
            table: "Subscriptions",
            type: "real",
            nullable: true);

        migrationBuilder.AddColumn<float>(
            name: "DatavalidUncertainMatchMinLevel",
            table: "Subscriptions",
            type: "real",
            nullable: true);

        migrationBuilder.AddColumn<bool>(
            name: "DefaultVerifyFaceIdentityExternally",
            table: "Subscriptions",
            type: "boolean",
            nullable: true);

        // The varchar(5) limit means PostgreSQL rejects any provider code longer than five
        // characters; BioSessions gets a column with the same name and size further down.
        migrationBuilder.AddColumn<string>(
            name: "FaceIdentityVerificationProviderCode",
            table: "Subscriptions",
            type: "character varying(5)",
            maxLength: 5,
            nullable: true);

        migrationBuilder.AddColumn<int>(
            name: "FortFaceGoodMatchMinRank",
            table: "Subscriptions",
            type: "integer",
            nullable: true);

        migrationBuilder.AddColumn<int>(
            name: "FortFaceUncertainMatchMinRank",
            table: "Subscriptions",
            type: "integer",
            nullable: true);

        // Integer ranks on sessions, alongside the integer rank thresholds added to Subscriptions
        // above.
        migrationBuilder.AddColumn<int>(
            name: "IdentityRank",
            table: "FortFaceSessions",
            type: "integer",
            nullable: true);

        // Only a plain uuid column is added here; its unique index and its foreign key to
        // BioSessionDataBlobs come at the end of Up.
        migrationBuilder.AddColumn<Guid>(
            name: "PreparedFaceIdentityVerificationImageId",
            table: "FortFaceSessions",
            type: "uuid",
            nullable: true);

        migrationBuilder.AddColumn<string>(
            name: "FaceIdentityVerificationProviderCode",
            table: "BioSessions",
            type: "character varying(5)",
            maxLength: 5,
            nullable: true);

        // character(8) is fixed length: PostgreSQL pads shorter values with spaces, so a
        // three-letter code is stored as eight characters.
        migrationBuilder.AddColumn<string>(
            name: "FaceIdentityVerificationResultCode",
            table: "BioSessions",
            type: "character(8)",
            fixedLength: true,
            maxLength: 8,
            nullable: true);

        // Nullable, so blobs stored before this migration keep NULL for both digest and length.
        migrationBuilder.AddColumn<string>(
            name: "EncryptedContentDigest",
            table: "BioSessionDataBlobs",
            type: "character varying(64)",
            maxLength: 64,
            nullable: true);

        migrationBuilder.AddColumn<int>(
            name: "EncryptedContentLength",
            table: "BioSessionDataBlobs",
            type: "integer",
            nullable: true);

        // IdentityScore and the two HttpContext flags are NOT NULL, so every insert must supply
        // them.
        migrationBuilder.CreateTable(
            name: "DatavalidSessions",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uuid", nullable: false),
                BioSessionId = table.Column<Guid>(type: "uuid", nullable: false),
                IdentityScore = table.Column<string>(type: "character varying(11)", maxLength: 11, nullable: false),
                HttpContextCreated = table.Column<bool>(type: "boolean", nullable: false),
                HttpContextStub = table.Column<bool>(type: "boolean", nullable: false),
                UserAgentCreated = table.Column<bool>(type: "boolean", nullable: true),
                GeolocationCreated = table.Column<float>(type: "real", nullable: true),
                TransactionId = table.Column<Guid>(type: "uuid", nullable: true),
                PreparedImageId = table.Column<Guid>(type: "uuid", nullable: true),
                UserSecurityContext = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: true),
                IdentityRank = table.Column<int>(type: "integer", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_DatavalidSessions", x => x.Id);
                // No onDelete is given, so the key uses NO ACTION, and deleting a blob still
                // referenced as a prepared image fails.
                table.ForeignKey(
                    name: "FK_DatavalidSessions_BioSessionDataBlobs_PreparedImageId",
                    column: x => x.PreparedImageId,
                    principalTable: "BioSessionDataBlobs",
                    principalColumn: "Id");
                // Cascade: deleting a BioSessions row also deletes its DatavalidSessions rows.
                table.ForeignKey(
                    name: "FK_DatavalidSessions_BioSessions_BioSessionId",
                    column: x => x.BioSessionId,
                    principalTable: "BioSessions",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
                // NO ACTION as well: a referenced Transactions row cannot be deleted while a
                // DatavalidSessions row points to it.
                table.ForeignKey(
                    name: "FK_DatavalidSessions_Transactions_TransactionId",
                    column: x => x.TransactionId,
                    principalTable: "Transactions",
                    principalColumn: "Id");
            });

        // A unique index on a nullable column lets many rows hold NULL, because PostgreSQL treats
        // NULLs as distinct by default. Each non-null image id can still appear in only one
        // FortFaceSessions row.
        migrationBuilder.CreateIndex(
            name: "IX_FortFaceSessions_PreparedFaceIdentityVerificationImageId",
            table: "FortFaceSessions",
            column: "PreparedFaceIdentityVerificationImageId",
            unique: true);

        // The index is not unique, so one BioSession may own several DatavalidSessions rows.
        migrationBuilder.CreateIndex(
            name: "IX_DatavalidSessions_BioSessionId",
            table: "DatavalidSessions",
            column: "BioSessionId");

        // Same unique-but-nullable rule as the FortFaceSessions index: one prepared image per
        // DatavalidSessions row.
        migrationBuilder.CreateIndex(
            name: "IX_DatavalidSessions_PreparedImageId",
            table: "DatavalidSessions",
            column: "PreparedImageId",
            unique: true);

        migrationBuilder.CreateIndex(
            name: "IX_DatavalidSessions_TransactionId",
            table: "DatavalidSessions",
            column: "TransactionId");

        // The name ends in "~" because EF Core shortens generated names to fit PostgreSQL's
        // 63-byte identifier limit. No onDelete is given, so this key is NO ACTION too.
        migrationBuilder.AddForeignKey(
            name: "FK_FortFaceSessions_BioSessionDataBlobs_PreparedFaceIdentityVe~",
            table: "FortFaceSessions",
            column: "PreparedFaceIdentityVerificationImageId",
            principalTable: "BioSessionDataBlobs",
            principalColumn: "Id");
    }
}

/*
 * Adds fifteen columns to the BioEnrollmentBatches and BioEnrollmentBatchEntries tables through EF
 * Core on PostgreSQL, and replaces a two-column index on entries with a three-column one that also
 * carries NextAttemptUtc. Up drops the old index first, adds the thirteen batch columns and two
 * entry columns, then builds the new indexes, which depend on columns added just above them. Down
 * runs the same steps in reverse: it drops the new indexes, drops every added column, and
 * recreates the old index.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Melsano.TelreTo.Site.Entities;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.Postgres;

/// <inheritdoc />
[DbContext(typeof(PostgresDbContext))]
[Migration("20261018202332_AddBioEnrollmentBatchScaleAndEncryptedUpload")]
public partial class AddBioEnrollmentBatchScaleAndEncryptedUpload : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The replacement index built at the end of Up leads with the same BatchId and
        // DateProcessedUtc key, and Down recreates this exact index to restore the earlier schema.
        migrationBuilder.DropIndex(
            name: "IX_BioEnrollmentBatchEntries_BatchId_DateProcessedUtc",
            table: "BioEnrollmentBatchEntries");

        // Nullable string columns leave existing rows NULL. The maxLength of 100 becomes character
        // varying(100), so PostgreSQL rejects longer values.
        migrationBuilder.AddColumn<string>(
            name: "BlobName",
            table: "BioEnrollmentBatches",
            type: "character varying(100)",
            maxLength: 100,
            nullable: true);

        // A non-nullable column needs a default so that existing batch rows can be filled in. Each
        // existing row starts this counter at 0.
        migrationBuilder.AddColumn<int>(
            name: "ConsecutiveOrphanSweeps",
            table: "BioEnrollmentBatches",
            type: "integer",
            nullable: false,
            defaultValue: 0);

        migrationBuilder.AddColumn<int>(
            name: "ConsecutiveRunFailures",
            table: "BioEnrollmentBatches",
            type: "integer",
            nullable: false,
            defaultValue: 0);

        // Both digest columns are nullable and capped at 64 characters, so existing batches start
        // with no digest.
        migrationBuilder.AddColumn<string>(
            name: "DeclaredFileDigest",
            table: "BioEnrollmentBatches",
            type: "character varying(64)",
            maxLength: 64,
            nullable: true);

        migrationBuilder.AddColumn<string>(
            name: "EncryptedFileDigest",
            table: "BioEnrollmentBatches",
            type: "character varying(64)",
            maxLength: 64,
            nullable: true);

        // Existing rows get a timestamp equal to DateTime.MinValue, and reading code sees that
        // value until the column is written.
        migrationBuilder.AddColumn<DateTime>(
            name: "LastPausedUtc",
            table: "BioEnrollmentBatches",
            type: "timestamp with time zone",
            nullable: false,
            defaultValue: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

        migrationBuilder.AddColumn<DateTime>(
            name: "LastRunActivityUtc",
            table: "BioEnrollmentBatches",
            type: "timestamp with time zone",
            nullable: false,
            defaultValue: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

        // As with the other integer columns, existing batches start at 0 rather than NULL.
        migrationBuilder.AddColumn<int>(
            name: "RunGeneration",
            table: "BioEnrollmentBatches",
            type: "integer",
            nullable: false,
            defaultValue: 0);

        migrationBuilder.AddColumn<string>(
            name: "SourceBlobFolder",
            table: "BioEnrollmentBatches",
            type: "character varying(50)",
            maxLength: 50,
            nullable: true);

        migrationBuilder.AddColumn<string>(
            name: "SourceBlobName",
            table: "BioEnrollmentBatches",
            type: "character varying(100)",
            maxLength: 100,
            nullable: true);

        migrationBuilder.AddColumn<int>(
            name: "SourceSegmentCount",
            table: "BioEnrollmentBatches",
            type: "integer",
            nullable: false,
            defaultValue: 0);

        // This is the widest column added here, at 2000 characters, and it is nullable like the
        // other string columns.
        migrationBuilder.AddColumn<string>(
            name: "SourceUploadTicket",
            table: "BioEnrollmentBatches",
            type: "character varying(2000)",
            maxLength: 2000,
            nullable: true);

        // Unlike BlobName, this column is a PostgreSQL uuid, and it stays NULL on existing rows.
        migrationBuilder.AddColumn<Guid>(
            name: "UploadBlobName",
            table: "BioEnrollmentBatches",
            type: "uuid",
            nullable: true);

        // These per-entry columns are non-nullable, so every existing entry starts with Attempts 0
        // and NextAttemptUtc equal to DateTime.MinValue.
        migrationBuilder.AddColumn<int>(
            name: "Attempts",
            table: "BioEnrollmentBatchEntries",
            type: "integer",
            nullable: false,
            defaultValue: 0);

        migrationBuilder.AddColumn<DateTime>(
            name: "NextAttemptUtc",
            table: "BioEnrollmentBatchEntries",
            type: "timestamp with time zone",
            nullable: false,
            defaultValue: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

        // PostgreSQL unique indexes treat NULLs as distinct by default. Every existing row is NULL
        // right after the column is added, so index creation succeeds, and afterwards only
        // non-NULL values must be unique.
        migrationBuilder.CreateIndex(
            name: "IX_BioEnrollmentBatches_UploadBlobName",
            table: "BioEnrollmentBatches",
            column: "UploadBlobName",
            unique: true);

        // The Npgsql IndexInclude annotation emits INCLUDE (NextAttemptUtc), which stores the
        // column in the index without making it part of the key. This step must follow the
        // AddColumn for NextAttemptUtc. Id as the third key column breaks ties between entries
        // that share a BatchId and DateProcessedUtc.
        migrationBuilder.CreateIndex(
            name: "IX_BioEnrollmentBatchEntries_BatchId_DateProcessedUtc_Id",
            table: "BioEnrollmentBatchEntries",
            columns: new[] { "BatchId", "DateProcessedUtc", "Id" })
            .Annotation("Npgsql:IndexInclude", new[] { "NextAttemptUtc" });
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Down removes both indexes before dropping the columns they reference, mirroring Up in
        // reverse.
        migrationBuilder.DropIndex(
            name: "IX_BioEnrollmentBatches_UploadBlobName",
            table: "BioEnrollmentBatches");

        migrationBuilder.DropIndex(
            name: "IX_BioEnrollmentBatchEntries_BatchId_DateProcessedUtc_Id",
            table: "BioEnrollmentBatchEntries");

        // Dropping a column discards its data, so rolling back loses every value stored in these
        // columns.
        migrationBuilder.DropColumn(
            name: "BlobName",
            table: "BioEnrollmentBatches");

        migrationBuilder.DropColumn(
            name: "ConsecutiveOrphanSweeps",
            table: "BioEnrollmentBatches");

        migrationBuilder.DropColumn(
            name: "ConsecutiveRunFailures",
            table: "BioEnrollmentBatches");

        migrationBuilder.DropColumn(
            name: "DeclaredFileDigest",
            table: "BioEnrollmentBatches");

        migrationBuilder.DropColumn(
            name: "EncryptedFileDigest",
            table: "BioEnrollmentBatches");

        migrationBuilder.DropColumn(
            name: "LastPausedUtc",
            table: "BioEnrollmentBatches");

        migrationBuilder.DropColumn(
            name: "LastRunActivityUtc",
            table: "BioEnrollmentBatches");

        migrationBuilder.DropColumn(
            name: "RunGeneration",
            table: "BioEnrollmentBatches");

        migrationBuilder.DropColumn(
            name: "SourceBlobFolder",
            table: "BioEnrollmentBatches");

        migrationBuilder.DropColumn(
            name: "SourceBlobName",
            table: "BioEnrollmentBatches");

        migrationBuilder.DropColumn(
            name: "SourceSegmentCount",
            table: "BioEnrollmentBatches");

        migrationBuilder.DropColumn(
            name: "SourceUploadTicket",
            table: "BioEnrollmentBatches");

        migrationBuilder.DropColumn(
            name: "UploadBlobName",
            table: "BioEnrollmentBatches");

        // Dropping NextAttemptUtc removes the last dependency of the INCLUDE index that was
        // dropped above.
        migrationBuilder.DropColumn(
            name: "Attempts",
            table: "BioEnrollmentBatchEntries");

        migrationBuilder.DropColumn(
            name: "NextAttemptUtc",
            table: "BioEnrollmentBatchEntries");

        // The original two-column index is recreated last, once the entry columns are gone, which
        // restores the schema as it stood before Up.
        migrationBuilder.CreateIndex(
            name: "IX_BioEnrollmentBatchEntries_BatchId_DateProcessedUtc",
            table: "BioEnrollmentBatchEntries",
            columns: new[] { "BatchId", "DateProcessedUtc" });
    }
}

/*
 * An Entity Framework Core migration for SQL Server that reshapes the enrollment batch tables. Up
 * swaps the two-column index on BioEnrollmentBatchEntries for a three-column index, adds tracking
 * columns to BioEnrollmentBatches and retry columns to BioEnrollmentBatchEntries, and finishes
 * with a filtered unique index. Down undoes this in reverse order: it drops both new indexes
 * first, then every added column, and rebuilds the original index last. Each index is dropped
 * before the columns it covers, because SQL Server will not drop a column that an index still
 * references.
 */
#nullable disable

using System;
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Melsano.TelreTo.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20261018202326_AddBioEnrollmentBatchScaleAndEncryptedUpload")]
    public partial class AddBioEnrollmentBatchScaleAndEncryptedUpload : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The old index is dropped at the start. Its replacement, with the same leading
            // columns plus Id, is created at the end of Up, after NextAttemptUtc exists so that
            // the new index can include that column.
            migrationBuilder.DropIndex(
                name: "IX_BioEnrollmentBatchEntries_BatchId_DateProcessedUtc",
                table: "BioEnrollmentBatchEntries");

            // Nullable string columns need no default, so existing batch rows get NULL. The
            // maxLength value matches the declared nvarchar size.
            migrationBuilder.AddColumn<string>(
                name: "BlobName",
                table: "BioEnrollmentBatches",
                type: "nvarchar(100)",
                maxLength: 100,
                nullable: true);

            // A non-nullable column added to a table that already holds rows needs a default
            // value. Every existing batch starts with this counter at 0.
            migrationBuilder.AddColumn<int>(
                name: "ConsecutiveOrphanSweeps",
                table: "BioEnrollmentBatches",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "ConsecutiveRunFailures",
                table: "BioEnrollmentBatches",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<string>(
                name: "DeclaredFileDigest",
                table: "BioEnrollmentBatches",
                type: "nvarchar(64)",
                maxLength: 64,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "EncryptedFileDigest",
                table: "BioEnrollmentBatches",
                type: "nvarchar(64)",
                maxLength: 64,
                nullable: true);

            // The default is DateTime's minimum value, 0001-01-01 00:00:00, which is also the
            // lowest value datetime2 can store. Existing rows receive it because the column is
            // non-nullable.
            migrationBuilder.AddColumn<DateTime>(
                name: "LastPausedUtc",
                table: "BioEnrollmentBatches",
                type: "datetime2",
                nullable: false,
                defaultValue: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            migrationBuilder.AddColumn<DateTime>(
                name: "LastRunActivityUtc",
                table: "BioEnrollmentBatches",
                type: "datetime2",
                nullable: false,
                defaultValue: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            // Like the other int columns here, existing rows are filled with 0.
            migrationBuilder.AddColumn<int>(
                name: "RunGeneration",
                table: "BioEnrollmentBatches",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<string>(
                name: "SourceBlobFolder",
                table: "BioEnrollmentBatches",
                type: "nvarchar(50)",
                maxLength: 50,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "SourceBlobName",
                table: "BioEnrollmentBatches",
                type: "nvarchar(100)",
                maxLength: 100,
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "SourceSegmentCount",
                table: "BioEnrollmentBatches",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // At nvarchar(2000) this is the widest column the migration adds.
            migrationBuilder.AddColumn<string>(
                name: "SourceUploadTicket",
                table: "BioEnrollmentBatches",
                type: "nvarchar(2000)",
                maxLength: 2000,
                nullable: true);

            // The C# type is Guid, so the column is stored as uniqueidentifier despite its name.
            // It is nullable, so existing rows get NULL and the filtered unique index below still
            // works for them.
            migrationBuilder.AddColumn<Guid>(
                name: "UploadBlobName",
                table: "BioEnrollmentBatches",
                type: "uniqueidentifier",
                nullable: true);

            // These are the new per-entry columns. Existing entries start with Attempts at 0.
            migrationBuilder.AddColumn<int>(
                name: "Attempts",
                table: "BioEnrollmentBatchEntries",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Existing entries get the minimum datetime2 value, which sorts before any later date
            // stored in this column.
            migrationBuilder.AddColumn<DateTime>(
                name: "NextAttemptUtc",
                table: "BioEnrollmentBatchEntries",
                type: "datetime2",
                nullable: false,
                defaultValue: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            // The filter enforces uniqueness only among non-NULL values. Without the filter, SQL
            // Server would treat NULLs as equal and would allow only one batch with no
            // UploadBlobName.
            migrationBuilder.CreateIndex(
                name: "IX_BioEnrollmentBatches_UploadBlobName",
                table: "BioEnrollmentBatches",
                column: "UploadBlobName",
                unique: true,
                filter: "[UploadBlobName] IS NOT NULL");

            // The key order is BatchId, then DateProcessedUtc, then Id. For example, entries with
            // the same batch and the same DateProcessedUtc are ordered by Id. NextAttemptUtc is
            // stored as a non-key included column, so a query on these keys can read it from the
            // index without a lookup into the table.
            migrationBuilder.CreateIndex(
                name: "IX_BioEnrollmentBatchEntries_BatchId_DateProcessedUtc_Id",
                table: "BioEnrollmentBatchEntries",
                columns: new[] { "BatchId", "DateProcessedUtc", "Id" })
                .Annotation("SqlServer:Include", new[] { "NextAttemptUtc" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The indexes go first. UploadBlobName and NextAttemptUtc cannot be dropped further
            // down while an index still references them.
            migrationBuilder.DropIndex(
                name: "IX_BioEnrollmentBatches_UploadBlobName",
                table: "BioEnrollmentBatches");

            migrationBuilder.DropIndex(
                name: "IX_BioEnrollmentBatchEntries_BatchId_DateProcessedUtc_Id",
                table: "BioEnrollmentBatchEntries");

            // Dropping the columns discards whatever data they hold, so rolling back loses those
            // values.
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

            // This drop succeeds only because the index that included NextAttemptUtc was removed
            // at the start of Down.
            migrationBuilder.DropColumn(
                name: "Attempts",
                table: "BioEnrollmentBatchEntries");

            migrationBuilder.DropColumn(
                name: "NextAttemptUtc",
                table: "BioEnrollmentBatchEntries");

            // The original two-column index without included columns is rebuilt last, once the
            // wider index and the new columns are gone.
            migrationBuilder.CreateIndex(
                name: "IX_BioEnrollmentBatchEntries_BatchId_DateProcessedUtc",
                table: "BioEnrollmentBatchEntries",
                columns: new[] { "BatchId", "DateProcessedUtc" });
        }
    }
}

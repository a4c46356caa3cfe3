/*
 * Migration for the Postgres context that adds a nullable uuid column,
 * EncryptedRecordingStorageId, to the VideoConferences table and drops it again on rollback.
 */
using System;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres;

[DbContext(typeof(PostgresDbContext))]
[Microsoft.EntityFrameworkCore.Migrations.Migration("20250912000936_VideoconferenceEncryptedStorageId")]
public partial class VideoconferenceEncryptedStorageId : Microsoft.EntityFrameworkCore.Migrations.Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Nullable, so existing rows get the column without a default and hold null until a value
        // is written.
        migrationBuilder.AddColumn<Guid>(
            name: "EncryptedRecordingStorageId",
            table: "VideoConferences",
            type: "uuid",
            nullable: true);
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Rolling back discards any identifiers already stored in this column.
        migrationBuilder.DropColumn(
            name: "EncryptedRecordingStorageId",
            table: "VideoConferences");
    }
}

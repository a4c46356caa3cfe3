/*
 * EF Core migration for PostgreSQL: applying it drops the SessionId column from VideoConferences,
 * and rolling it back re-adds that column.
 */
#nullable disable

using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres;

[DbContext(typeof(PostgresDbContext))]
[Migration("20250818151610_RemovedJitsiSessionId")]
public partial class RemovedJitsiSessionId : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Dropping the column discards all stored session values, so rolling back cannot recover
        // them.
        migrationBuilder.DropColumn(
            name: "SessionId",
            table: "VideoConferences");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Nullable, so existing rows can take null when the column returns on rollback.
        migrationBuilder.AddColumn<string>(
            name: "SessionId",
            table: "VideoConferences",
            type: "character varying(100)",
            maxLength: 100,
            nullable: true
        );
    }
}

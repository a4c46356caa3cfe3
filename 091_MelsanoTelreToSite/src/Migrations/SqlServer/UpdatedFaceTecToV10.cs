/*
 * An Entity Framework Core migration for SQL Server that adds an `int` `SdkMajorVersion` column to
 * the FaceTec session and face map tables. It also creates `FaceTecLaunchInfos`, which hangs off
 * `BioSessions` and can point to one `FaceTecSessions` row, and `FaceTecReplayChecks`, which hangs
 * off launch infos and holds unique hashes. `Up` builds tables before the indexes and foreign keys
 * that depend on them. `Down` removes everything in reverse dependency order.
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
    [Migration("20260615142155_UpdatedFaceTecToV10")]
    public partial class UpdatedFaceTecToV10 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is NOT NULL on a table that may already hold rows, so `defaultValue` 9 is
            // what gives every existing session a value and lets the ALTER succeed.
            migrationBuilder.AddColumn<int>(
                name: "SdkMajorVersion",
                table: "FaceTecSessions",
                type: "int",
                nullable: false,
                defaultValue: 9);

            // Same pattern as for sessions: existing face maps get 9, and new rows get 9 unless a
            // value is supplied.
            migrationBuilder.AddColumn<int>(
                name: "SdkMajorVersion",
                table: "FaceTecFaceMaps",
                type: "int",
                nullable: false,
                defaultValue: 9);

            // `BioSessionId` is required while `SessionId` is nullable, so a launch info always
            // belongs to a bio session but may have no `FaceTecSessions` row linked;
            // `ExpectedLanguage` holds at most 3 characters.
            migrationBuilder.CreateTable(
                name: "FaceTecLaunchInfos",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    SdkMajorVersion = table.Column<int>(type: "int", nullable: false),
                    BiometricVendorStorageId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    ProcessParallel = table.Column<bool>(type: "bit", nullable: false),
                    BioSessionId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    SessionId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    ExpectedLanguage = table.Column<string>(type: "nvarchar(3)", maxLength: 3, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FaceTecLaunchInfos", x => x.Id);
                    // Cascade means deleting a `BioSessions` row deletes its launch infos, and
                    // through the replay-check foreign key below, their replay checks too.
                    table.ForeignKey(
                        name: "FK_FaceTecLaunchInfos_BioSessions_BioSessionId",
                        column: x => x.BioSessionId,
                        principalTable: "BioSessions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict blocks deleting a `FaceTecSessions` row while any launch info still
                    // references it.
                    table.ForeignKey(
                        name: "FK_FaceTecLaunchInfos_FaceTecSessions_SessionId",
                        column: x => x.SessionId,
                        principalTable: "FaceTecSessions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // `Sha256Hash` is capped at 64 characters, the length of a SHA-256 digest written as
            // hex (32 bytes at 2 characters each).
            migrationBuilder.CreateTable(
                name: "FaceTecReplayChecks",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    LaunchInfoId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Sha256Hash = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: false),
                    Timestamp = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FaceTecReplayChecks", x => x.Id);
                    table.ForeignKey(
                        name: "FK_FaceTecReplayChecks_FaceTecLaunchInfos_LaunchInfoId",
                        column: x => x.LaunchInfoId,
                        principalTable: "FaceTecLaunchInfos",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateIndex(
                name: "IX_FaceTecLaunchInfos_BioSessionId",
                table: "FaceTecLaunchInfos",
                column: "BioSessionId");

            // The filter makes the index unique only over non-null values, so each session links
            // to at most one launch info while any number of launch infos may have no session.
            migrationBuilder.CreateIndex(
                name: "IX_FaceTecLaunchInfos_SessionId",
                table: "FaceTecLaunchInfos",
                column: "SessionId",
                unique: true,
                filter: "[SessionId] IS NOT NULL");

            migrationBuilder.CreateIndex(
                name: "IX_FaceTecReplayChecks_LaunchInfoId",
                table: "FaceTecReplayChecks",
                column: "LaunchInfoId");

            // This index is unique across the whole table, not per launch info, so inserting a
            // hash already stored under any launch info fails.
            migrationBuilder.CreateIndex(
                name: "IX_FaceTecReplayChecks_Sha256Hash",
                table: "FaceTecReplayChecks",
                column: "Sha256Hash",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Replay checks must go first because their foreign key references
            // `FaceTecLaunchInfos`; dropping that table first would be rejected.
            migrationBuilder.DropTable(
                name: "FaceTecReplayChecks");

            migrationBuilder.DropTable(
                name: "FaceTecLaunchInfos");

            // Dropping the columns discards stored values; running `Up` again resets every
            // existing row to 9.
            migrationBuilder.DropColumn(
                name: "SdkMajorVersion",
                table: "FaceTecSessions");

            migrationBuilder.DropColumn(
                name: "SdkMajorVersion",
                table: "FaceTecFaceMaps");
        }
    }
}

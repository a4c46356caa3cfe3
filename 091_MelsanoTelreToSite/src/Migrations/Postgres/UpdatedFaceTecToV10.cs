/*
 * Schema migration for the Postgres context. It adds an integer SDK major-version column to the
 * existing session and face-map tables. It also creates two tables: launch-info rows, each tied to
 * a bio session and optionally to one session, and replay-check rows that each hold a 64-character
 * SHA-256 hash for a launch info. Up creates the launch-info table before the replay-check table
 * because the replay-check foreign key points at it, and Down drops them in reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Melsano.TelreTo.Site.Entities;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20260615142227_UpdatedFaceTecToV10")]
    public partial class UpdatedFaceTecToV10 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so the default fills it in for rows that already exist,
            // and every existing session gets 9.
            migrationBuilder.AddColumn<int>(
                name: "SdkMajorVersion",
                table: "FaceTecSessions",
                type: "integer",
                nullable: false,
                defaultValue: 9);

            migrationBuilder.AddColumn<int>(
                name: "SdkMajorVersion",
                table: "FaceTecFaceMaps",
                type: "integer",
                nullable: false,
                defaultValue: 9);

            // Status holds at most 3 characters. SessionId and FaceMapId may be null, while
            // AssignedIp is always required whatever IpAssigned says.
            migrationBuilder.CreateTable(
                name: "FaceTecLaunchInfos",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    BioSessionId = table.Column<int>(type: "integer", nullable: false),
                    SessionId = table.Column<Guid>(type: "uuid", nullable: true),
                    IpAssigned = table.Column<bool>(type: "boolean", nullable: false),
                    AssignedIp = table.Column<Guid>(type: "uuid", nullable: false),
                    FaceMapId = table.Column<Guid>(type: "uuid", nullable: true),
                    Status = table.Column<string>(type: "character varying(3)", maxLength: 3, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FaceTecLaunchInfos", x => x.Id);
                    // Deleting a bio session also deletes its launch infos, and through the
                    // cascade below their replay checks as well.
                    table.ForeignKey(
                        name: "FK_FaceTecLaunchInfos_BioSessions_BioSessionId",
                        column: x => x.BioSessionId,
                        principalTable: "BioSessions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict blocks deleting a session while any launch info still references
                    // it.
                    table.ForeignKey(
                        name: "FK_FaceTecLaunchInfos_FaceTecSessions_SessionId",
                        column: x => x.SessionId,
                        principalTable: "FaceTecSessions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "FaceTecReplayChecks",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    LaunchInfoId = table.Column<Guid>(type: "uuid", nullable: false),
                    Sha256Hash = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    CreatedDate = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FaceTecReplayChecks", x => x.Id);
                    // Deleting a launch info removes all of its replay-check rows.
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

            // Postgres treats nulls as distinct in a unique index. Many launch infos can therefore
            // have no session, but each session links to at most one launch info.
            migrationBuilder.CreateIndex(
                name: "IX_FaceTecLaunchInfos_SessionId",
                table: "FaceTecLaunchInfos",
                column: "SessionId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_FaceTecReplayChecks_LaunchInfoId",
                table: "FaceTecReplayChecks",
                column: "LaunchInfoId");

            // A hash can be stored only once across the whole table, so inserting a repeated hash
            // fails even when it belongs to another launch info.
            migrationBuilder.CreateIndex(
                name: "IX_FaceTecReplayChecks_Sha256Hash",
                table: "FaceTecReplayChecks",
                column: "Sha256Hash",
                unique: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(name: "FaceTecReplayChecks");
            migrationBuilder.DropTable(name: "FaceTecLaunchInfos");
            // Dropping the columns discards their stored values, and running Up again resets every
            // row to 9.
            migrationBuilder.DropColumn(name: "SdkMajorVersion", table: "FaceTecSessions");
            migrationBuilder.DropColumn(name: "SdkMajorVersion", table: "FaceTecFaceMaps");
        }
    }
}

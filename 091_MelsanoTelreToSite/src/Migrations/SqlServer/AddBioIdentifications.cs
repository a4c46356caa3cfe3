/*
 * Schema migration for SQL Server that adds identification settings to Subscriptions and
 * identification results to BioSessions, and creates three linked tables: FaceTecAbisDatabases,
 * FaceTecAbisRecords that point into them, and FaceTecAbisMatches that point at records. The steps
 * are ordered by dependency. New columns come first, then tables in the order their foreign keys
 * need them, then indexes, and last the two BioSessions foreign keys. Those two must wait until
 * FaceTecAbisMatches exists, because BestMatchId references it. Every added column is nullable, so
 * existing rows take NULL and no default value is supplied.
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
    [Migration("20260326204014_AddBioIdentifications")]
    public partial class AddBioIdentifications : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable bit, so existing subscriptions get NULL rather than false; code reading
            // this column has to handle a third, unset state.
            migrationBuilder.AddColumn<bool>(
                name: "BioIdentificationsEnabled",
                table: "Subscriptions",
                type: "bit",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "EnrollmentIdentifyDuplicates",
                table: "Subscriptions",
                type: "bit",
                nullable: true);

            // Holds the Id of a FaceTecAbisMatches row. Its foreign key is added at the end of Up,
            // once that table has been created.
            migrationBuilder.AddColumn<Guid>(
                name: "BestMatchId",
                table: "BioSessions",
                type: "uniqueidentifier",
                nullable: true);

            // With fixedLength and nchar(8), SQL Server pads shorter codes with trailing spaces up
            // to 8 characters. For example, "E1" is stored as "E1" followed by six spaces, so
            // comparisons in code may need trimming.
            migrationBuilder.AddColumn<string>(
                name: "IdentificationFailureCode",
                table: "BioSessions",
                type: "nchar(8)",
                fixedLength: true,
                maxLength: 8,
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "IdentifiedSubjectId",
                table: "BioSessions",
                type: "uniqueidentifier",
                nullable: true);

            // Nullable int on the session. The same name in FaceTecAbisMatches is declared
            // non-nullable.
            migrationBuilder.AddColumn<int>(
                name: "MatchLevel",
                table: "BioSessions",
                type: "int",
                nullable: true);

            // No foreign key is declared on BioSubjectId here, so the database does not check that
            // it names an existing subject. Label is limited to 8 characters.
            migrationBuilder.CreateTable(
                name: "FaceTecAbisDatabases",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    BioSubjectId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Label = table.Column<string>(type: "nvarchar(8)", maxLength: 8, nullable: false),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedOn = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FaceTecAbisDatabases", x => x.Id);
                });

            // Created after FaceTecAbisDatabases because DatabaseId references it. Rows carry a
            // DeletedOn timestamp, and because of the Restrict keys below, marking a row deleted
            // this way leaves any matches that point at it valid.
            migrationBuilder.CreateTable(
                name: "FaceTecAbisRecords",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    EnrollmentSessionId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    BioSubjectId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    DatabaseId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FaceTecAbisRecords", x => x.Id);
                    // Restrict makes deleting a BioSessions row fail while any record still names
                    // it as its enrollment session. The other two keys on this table behave the
                    // same way for subjects and databases.
                    table.ForeignKey(
                        name: "FK_FaceTecAbisRecords_BioSessions_EnrollmentSessionId",
                        column: x => x.EnrollmentSessionId,
                        principalTable: "BioSessions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_FaceTecAbisRecords_BioSubjects_BioSubjectId",
                        column: x => x.BioSubjectId,
                        principalTable: "BioSubjects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_FaceTecAbisRecords_FaceTecAbisDatabases_DatabaseId",
                        column: x => x.DatabaseId,
                        principalTable: "FaceTecAbisDatabases",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Created last of the three because RecordId references FaceTecAbisRecords.
            // BioSessions.BestMatchId in turn references this table, which closes a loop back to
            // BioSessions.
            migrationBuilder.CreateTable(
                name: "FaceTecAbisMatches",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    BioSessionId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    RecordId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    MatchLevel = table.Column<int>(type: "int", nullable: false),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FaceTecAbisMatches", x => x.Id);
                    table.ForeignKey(
                        name: "FK_FaceTecAbisMatches_BioSessions_BioSessionId",
                        column: x => x.BioSessionId,
                        principalTable: "BioSessions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_FaceTecAbisMatches_FaceTecAbisRecords_RecordId",
                        column: x => x.RecordId,
                        principalTable: "FaceTecAbisRecords",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // One index per new foreign-key column; SQL Server does not create these
            // automatically. They support lookups by key and the checks Restrict runs when a
            // principal row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_BioSessions_BestMatchId",
                table: "BioSessions",
                column: "BestMatchId");

            migrationBuilder.CreateIndex(
                name: "IX_BioSessions_IdentifiedSubjectId",
                table: "BioSessions",
                column: "IdentifiedSubjectId");

            migrationBuilder.CreateIndex(
                name: "IX_FaceTecAbisMatches_BioSessionId",
                table: "FaceTecAbisMatches",
                column: "BioSessionId");

            migrationBuilder.CreateIndex(
                name: "IX_FaceTecAbisMatches_RecordId",
                table: "FaceTecAbisMatches",
                column: "RecordId");

            migrationBuilder.CreateIndex(
                name: "IX_FaceTecAbisRecords_BioSubjectId",
                table: "FaceTecAbisRecords",
                column: "BioSubjectId");

            migrationBuilder.CreateIndex(
                name: "IX_FaceTecAbisRecords_DatabaseId",
                table: "FaceTecAbisRecords",
                column: "DatabaseId");

            migrationBuilder.CreateIndex(
                name: "IX_FaceTecAbisRecords_EnrollmentSessionId",
                table: "FaceTecAbisRecords",
                column: "EnrollmentSessionId");

            // Added with AddForeignKey rather than inside a CreateTable, because BioSessions
            // already exists and is only being altered.
            migrationBuilder.AddForeignKey(
                name: "FK_BioSessions_BioSubjects_IdentifiedSubjectId",
                table: "BioSessions",
                column: "IdentifiedSubjectId",
                principalTable: "BioSubjects",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // This key and FK_FaceTecAbisMatches_BioSessions_BioSessionId form a cycle. Under
            // Restrict, a session and its matches cannot be deleted in either order while both
            // links are set. BestMatchId has to be cleared to NULL first.
            migrationBuilder.AddForeignKey(
                name: "FK_BioSessions_FaceTecAbisMatches_BestMatchId",
                table: "BioSessions",
                column: "BestMatchId",
                principalTable: "FaceTecAbisMatches",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}

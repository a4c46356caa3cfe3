/*
 * Extends the Postgres schema for biometric identification by adding nullable flags to
 * Subscriptions and identification-result columns to BioSessions. It then creates three linked
 * tables: per-subscription databases, enrolled records pointing at a session, subject and
 * database, and matches tying a session to a record with a level. Tables are created in dependency
 * order so each foreign key's principal table already exists. Indexes on the foreign-key columns
 * come next, and the two BioSessions foreign keys are added last, since one points at a table
 * created in this same step.
 */
#pragma warning disable CS0219, CS1591, CS8073, CS0612, CS0618

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(Melsano.TelreTo.Site.Entities.PostgresDbContext))]
    [global::Microsoft.EntityFrameworkCore.Migrations.MigrationAttribute("20260326204036_AddBioIdentifications")]
    public partial class AddBioIdentifications : global::Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <summary>
        /// Adds every element with the builder in order, so any reordering must still create each
        /// referenced table before the foreign key that points at it.
        /// </summary>
        protected override void Up(global::Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // New Subscriptions and BioSessions columns are nullable, so existing rows get NULL
            // and no default value is needed when the columns are added.
            migrationBuilder.AddColumn<bool>(name: "BioIdentificationsEnabled", table: "Subscriptions", type: "boolean", nullable: true);

            migrationBuilder.AddColumn<bool>(name: "EnrollmentIdentifyDuplicates", table: "Subscriptions", type: "boolean", nullable: true);

            migrationBuilder.AddColumn<global::System.Guid>(name: "BestMatchId", table: "BioSessions", type: "uuid", nullable: true);

            // As fixed-length character(8), a shorter code is stored space-padded to 8 characters,
            // while a value longer than 8 is rejected by the column type.
            migrationBuilder.AddColumn<string>(name: "IdentificationFailureCode", table: "BioSessions", type: "character(8)", maxLength: 8, nullable: true, fixedLength: true);

            migrationBuilder.AddColumn<global::System.Guid>(name: "IdentifiedSubjectId", table: "BioSessions", type: "uuid", nullable: true);

            migrationBuilder.AddColumn<int>(name: "MatchLevel", table: "BioSessions", type: "integer", nullable: true);

            // Created first because FaceTecAbisRecords.DatabaseId references this table's Id;
            // ExternalId, as character varying(8), accepts at most 8 characters.
            migrationBuilder.CreateTable(
                name: "FaceTecAbisDatabases",
                columns: table => new
                {
                    Id = table.Column<global::System.Guid>(type: "uuid", nullable: false),
                    SubscriptionId = table.Column<global::System.Guid>(type: "uuid", nullable: false),
                    ExternalId = table.Column<string>(type: "character varying(8)", maxLength: 8, nullable: false),
                    CreatedOn = table.Column<global::System.DateTime>(type: "timestamp with time zone", nullable: false),
                    DeletedOn = table.Column<global::System.DateTime>(type: "timestamp with time zone", nullable: true)
                },
                constraints: (table) => { });

            // Each record links one enrollment BioSession, one BioSubject and one
            // FaceTecAbisDatabases row, and all three ids are required.
            migrationBuilder.CreateTable(
                name: "FaceTecAbisRecords",
                columns: table => new
                {
                    Id = table.Column<global::System.Guid>(type: "uuid", nullable: false),
                    EnrollmentSessionId = table.Column<global::System.Guid>(type: "uuid", nullable: false),
                    BioSubjectId = table.Column<global::System.Guid>(type: "uuid", nullable: false),
                    DatabaseId = table.Column<global::System.Guid>(type: "uuid", nullable: false),
                    CreatedOn = table.Column<global::System.DateTime>(type: "timestamp with time zone", nullable: true)
                },
                constraints: (table) =>
                {
                    table.PrimaryKey("PK_FaceTecAbisRecords", x => x.Id);
                    // Restrict makes the database refuse to delete a BioSessions, BioSubjects or
                    // FaceTecAbisDatabases row while a record still references it.
                    table.ForeignKey(
                        name: "FK_FaceTecAbisRecords_BioSessions_EnrollmentSessionId",
                        column: x => x.EnrollmentSessionId,
                        principalTable: "BioSessions",
                        principalColumn: "Id",
                        onDelete: global::Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_FaceTecAbisRecords_BioSubjects_BioSubjectId",
                        column: x => x.BioSubjectId,
                        principalTable: "BioSubjects",
                        principalColumn: "Id",
                        onDelete: global::Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_FaceTecAbisRecords_FaceTecAbisDatabases_DatabaseId",
                        column: x => x.DatabaseId,
                        principalTable: "FaceTecAbisDatabases",
                        principalColumn: "Id",
                        onDelete: global::Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Restrict);
                });

            // Created after FaceTecAbisRecords because RecordId references it; BioSessionId points
            // back to BioSessions, forming a cycle with BestMatchId below.
            migrationBuilder.CreateTable(
                name: "FaceTecAbisMatches",
                columns: table => new
                {
                    Id = table.Column<global::System.Guid>(type: "uuid", nullable: false),
                    BioSessionId = table.Column<global::System.Guid>(type: "uuid", nullable: false),
                    RecordId = table.Column<global::System.Guid>(type: "uuid", nullable: false),
                    Level = table.Column<int>(type: "integer", nullable: false),
                    CreatedOn = table.Column<global::System.DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: (table) =>
                {
                    table.PrimaryKey("PK_FaceTecAbisMatches", x => x.Id);
                    // Under Restrict, a session with matches cannot be deleted until those matches
                    // are removed.
                    table.ForeignKey(
                        name: "FK_FaceTecAbisMatches_BioSessions_BioSessionId",
                        column: x => x.BioSessionId,
                        principalTable: "BioSessions",
                        principalColumn: "Id",
                        onDelete: global::Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_FaceTecAbisMatches_FaceTecAbisRecords_RecordId",
                        column: x => x.RecordId,
                        principalTable: "FaceTecAbisRecords",
                        principalColumn: "Id",
                        onDelete: global::Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Restrict);
                });

            // Postgres does not index referencing columns on its own, so these indexes support
            // joins from the foreign-key side and the Restrict checks run when a principal row is
            // deleted.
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

            // Added after CreateTable rather than inline, because BioSessions already exists and
            // is being altered here.
            migrationBuilder.AddForeignKey(
                name: "FK_BioSessions_BioSubjects_IdentifiedSubjectId",
                table: "BioSessions",
                column: "IdentifiedSubjectId",
                principalTable: "BioSubjects",
                principalColumn: "Id",
                onDelete: global::Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Restrict);

            // Must come after FaceTecAbisMatches exists. Because matches reference sessions and
            // sessions reference a best match, both with Restrict, deleting such a pair requires
            // first setting BestMatchId to NULL (it is nullable), then deleting the match, then
            // the session.
            migrationBuilder.AddForeignKey(
                name: "FK_BioSessions_FaceTecAbisMatches_BestMatchId",
                table: "BioSessions",
                column: "BestMatchId",
                principalTable: "FaceTecAbisMatches",
                principalColumn: "Id",
                onDelete: global::Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Restrict);
        }
    }
}

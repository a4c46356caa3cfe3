/*
 * Extends the schema for manual validation of bio sessions. It adds a nullable integer
 * AuthenticationMatchLevel to BioSessions and creates four tables: analysts (at most one per
 * agent), validations (at most one per bio session, many per subscription), a per-analyst history
 * of status changes, and analyses that link one validation to one analyst. Up creates each parent
 * table before the tables whose foreign keys point at it. Down drops those tables in the reverse
 * order and then removes the column, so no drop hits a table that is still referenced.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.PostgresModel
{
    /// <inheritdoc />
    public partial class AddBioManualValidation : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing BioSessions rows take null and need no default
            // value.
            migrationBuilder.AddColumn<int>(
                name: "AuthenticationMatchLevel",
                table: "BioSessions",
                type: "integer",
                nullable: true);

            // Analysts store their current StatusCode and the time it last changed. WindowId is
            // nullable and has no foreign key, so the database does not check its value against
            // any table.
            migrationBuilder.CreateTable(
                name: "BioManualValidationAnalysts",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false),
                    StatusCode = table.Column<string>(type: "character varying(8)", maxLength: 8, nullable: false),
                    DateStatusChangedUtc = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    DateLastPollUtc = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    WindowId = table.Column<Guid>(type: "uuid", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BioManualValidationAnalysts", x => x.Id);
                    // Cascade: deleting an agent deletes its analyst row. That delete then
                    // cascades on to the analyst's status changes and analyses through their own
                    // foreign keys.
                    table.ForeignKey(
                        name: "FK_BioManualValidationAnalysts_Agents_UserId",
                        column: x => x.UserId,
                        principalTable: "Agents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each validation has a queue time, a status and a verdict count. DateResolvedUtc and
            // DateConflictedUtc are nullable, so either can stay unset while the validation is
            // open.
            migrationBuilder.CreateTable(
                name: "BioManualValidations",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SubscriptionId = table.Column<Guid>(type: "uuid", nullable: false),
                    BioSessionId = table.Column<Guid>(type: "uuid", nullable: false),
                    DateEnqueuedUtc = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    StatusCode = table.Column<string>(type: "character varying(8)", maxLength: 8, nullable: false),
                    VerdictsCount = table.Column<int>(type: "integer", nullable: false),
                    DateResolvedUtc = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    DateConflictedUtc = table.Column<DateTime>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BioManualValidations", x => x.Id);
                    // Restrict: a BioSession cannot be deleted while a validation still references
                    // it, so the validation has to be removed first.
                    table.ForeignKey(
                        name: "FK_BioManualValidations_BioSessions_BioSessionId",
                        column: x => x.BioSessionId,
                        principalTable: "BioSessions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Cascade from Subscriptions: deleting a subscription removes its validations,
                    // and through them their analyses.
                    table.ForeignKey(
                        name: "FK_BioManualValidations_Subscriptions_SubscriptionId",
                        column: x => x.SubscriptionId,
                        principalTable: "Subscriptions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // FromStatusCode is nullable, so a row can record a status change that has no previous
            // status. ToStatusCode and ReasonCode are always required.
            migrationBuilder.CreateTable(
                name: "BioManualValidationAnalystStatusChanges",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    AnalystId = table.Column<Guid>(type: "uuid", nullable: false),
                    FromStatusCode = table.Column<string>(type: "character varying(8)", maxLength: 8, nullable: true),
                    ToStatusCode = table.Column<string>(type: "character varying(8)", maxLength: 8, nullable: false),
                    ReasonCode = table.Column<string>(type: "character varying(8)", maxLength: 8, nullable: false),
                    DateUtc = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BioManualValidationAnalystStatusChanges", x => x.Id);
                    // The constraint name ends in "~" because it is shortened to fit PostgreSQL's
                    // 63-byte limit on identifiers.
                    table.ForeignKey(
                        name: "FK_BioManualValidationAnalystStatusChanges_BioManualValidation~",
                        column: x => x.AnalystId,
                        principalTable: "BioManualValidationAnalysts",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Analyses can be reached by two cascade paths, one from their analyst and one from
            // their validation. Deleting either parent removes the analysis row.
            migrationBuilder.CreateTable(
                name: "BioManualValidationAnalyses",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    ValidationId = table.Column<Guid>(type: "uuid", nullable: false),
                    AnalystId = table.Column<Guid>(type: "uuid", nullable: false),
                    RoleCode = table.Column<string>(type: "character varying(8)", maxLength: 8, nullable: false),
                    Slot = table.Column<int>(type: "integer", nullable: true),
                    OutcomeCode = table.Column<string>(type: "character varying(8)", maxLength: 8, nullable: true),
                    ReferenceFaceImageId = table.Column<Guid>(type: "uuid", nullable: true),
                    DateStartedUtc = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    DateEndedUtc = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BioManualValidationAnalyses", x => x.Id);
                    table.ForeignKey(
                        name: "FK_BioManualValidationAnalyses_BioManualValidationAnalysts_Ana~",
                        column: x => x.AnalystId,
                        principalTable: "BioManualValidationAnalysts",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_BioManualValidationAnalyses_BioManualValidations_Validation~",
                        column: x => x.ValidationId,
                        principalTable: "BioManualValidations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateIndex(
                name: "IX_BioManualValidationAnalyses_AnalystId",
                table: "BioManualValidationAnalyses",
                column: "AnalystId");

            // In PostgreSQL a unique index treats nulls as distinct by default. So a validation
            // may have any number of analyses with a null Slot, but a numbered slot is unique
            // within it. For example, two analyses cannot both hold Slot 1 of the same validation.
            migrationBuilder.CreateIndex(
                name: "IX_BioManualValidationAnalyses_ValidationId_Slot",
                table: "BioManualValidationAnalyses",
                columns: new[] { "ValidationId", "Slot" },
                unique: true);

            // The unique index on UserId allows at most one analyst row per agent.
            migrationBuilder.CreateIndex(
                name: "IX_BioManualValidationAnalysts_UserId",
                table: "BioManualValidationAnalysts",
                column: "UserId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_BioManualValidationAnalystStatusChanges_AnalystId",
                table: "BioManualValidationAnalystStatusChanges",
                column: "AnalystId");

            // The unique index on BioSessionId allows at most one manual validation per bio
            // session.
            migrationBuilder.CreateIndex(
                name: "IX_BioManualValidations_BioSessionId",
                table: "BioManualValidations",
                column: "BioSessionId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_BioManualValidations_SubscriptionId",
                table: "BioManualValidations",
                column: "SubscriptionId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Tables are dropped children first: analyses and status changes, then validations and
            // analysts. This way no table is dropped while a foreign key still points at it.
            migrationBuilder.DropTable(
                name: "BioManualValidationAnalyses");

            migrationBuilder.DropTable(
                name: "BioManualValidationAnalystStatusChanges");

            migrationBuilder.DropTable(
                name: "BioManualValidations");

            migrationBuilder.DropTable(
                name: "BioManualValidationAnalysts");

            // The column is removed last, after all the new tables are gone, which reverses Up
            // completely.
            migrationBuilder.DropColumn(
                name: "AuthenticationMatchLevel",
                table: "BioSessions");
        }
    }
}

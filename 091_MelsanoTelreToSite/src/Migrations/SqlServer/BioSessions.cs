/*
 * Reshapes the SQL Server schema in one forward step. It strips two subscription flags, a column
 * on the attempt table and a composite index on the face-session table, and adds link and 32-byte
 * fingerprint columns to those existing tables. It then builds five new tables for subjects,
 * identification documents, sessions, face maps and face subjects. References force the order:
 * existing tables gain their columns first, new tables are created so that inline foreign keys
 * only point at tables that already exist, indexes follow, and keys that point forward or close a
 * cycle come last. Two cycles exist, subjects with identification documents and face subjects with
 * face maps, so one side of each pair gets its key only after both tables exist.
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
    [Migration("20250620133100_BioSessions")]
    public partial class BioSessions : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Replaced later by a single-column SubscriptionId index on the same table, so queries
            // filtered by subscription keep an index after the second key part goes away.
            migrationBuilder.DropIndex(
                name: "IX_FaceTecSessions_SubscriptionId_ParentId",
                table: "FaceTecSessions");

            // Dropping these two flag columns deletes their stored values. Nothing in this step
            // copies them anywhere, so any per-subscription setting they held is gone once this
            // runs.
            migrationBuilder.DropColumn(
                name: "StoreFaceTecSessionData",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "SuppressFaceTecSessionData",
                table: "Subscriptions");

            // ParentId is removed outright, and existing attempt rows lose that value.
            migrationBuilder.DropColumn(
                name: "ParentId",
                table: "FaceTecAttempts");

            // Nullable, so existing session rows take the column without a default and hold NULL.
            // Its key to the face-subject table is attached at the end, once that table exists.
            migrationBuilder.AddColumn<Guid>(
                name: "AuthenticationSubjectId",
                table: "FaceTecSessions",
                type: "uniqueidentifier",
                nullable: true);

            // Nullable for the same reason. The key to BioSessions can only be added after that
            // table is created further down.
            migrationBuilder.AddColumn<Guid>(
                name: "BioSessionId",
                table: "FaceTecSessions",
                type: "uniqueidentifier",
                nullable: true);

            // binary(32) stores exactly 32 bytes, and SQL Server right-pads a shorter value with
            // zero bytes. Existing attempts start as NULL, which the filtered unique index below
            // accepts any number of times.
            migrationBuilder.AddColumn<byte[]>(
                name: "FaceScanHash",
                table: "FaceTecAttempts",
                type: "binary(32)",
                fixedLength: true,
                maxLength: 32,
                nullable: true);

            // Same shape as the face-scan column, with its own unique index, so the two values are
            // checked independently.
            migrationBuilder.AddColumn<byte[]>(
                name: "IdScanHash",
                table: "FaceTecAttempts",
                type: "binary(32)",
                fixedLength: true,
                maxLength: 32,
                nullable: true);

            // Non-null with default 0, so every existing attempt row is backfilled with 0 when the
            // column is added. A row inserted without a value also gets 0.
            migrationBuilder.AddColumn<int>(
                name: "JsonStorageBlobVersion",
                table: "FaceTecAttempts",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Created with only its primary key because BioSubjects and BioSessions, which
            // SubjectId and EnrollmentId point to, don't exist yet. It must precede BioSubjects,
            // which references it inline.
            migrationBuilder.CreateTable(
                name: "BioIdentificationDocuments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    SubjectId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    IsActivated = table.Column<bool>(type: "bit", nullable: false),
                    EnrollmentId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CreationDate = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BioIdentificationDocuments", x => x.Id);
                });

            // Both tables this one references, identification documents just above and
            // Subscriptions, already exist, so its keys are declared inline.
            migrationBuilder.CreateTable(
                name: "BioSubjects",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Identifier = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false),
                    SubscriptionId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ApplicationId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CustomIdentifier = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DateCreatedUtc = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CurrentIdentificationDocumentId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    DateUpdatedUtc = table.Column<DateTime>(type: "datetime2", nullable: false),
                    DateDeletedUtc = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BioSubjects", x => x.Id);
                    // Restrict: a document marked current on a subject can't be deleted until that
                    // subject's pointer is cleared or moved.
                    table.ForeignKey(
                        name: "FK_BioSubjects_BioIdentificationDocuments_CurrentIdentificationDocumentId",
                        column: x => x.CurrentIdentificationDocumentId,
                        principalTable: "BioIdentificationDocuments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Cascade: deleting a subscription row also deletes its subject rows, unless a
                    // Restrict key elsewhere blocks the delete.
                    table.ForeignKey(
                        name: "FK_BioSubjects_Subscriptions_SubscriptionId",
                        column: x => x.SubscriptionId,
                        principalTable: "Subscriptions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Holds two separate nullable subject references, EnrolledSubjectId and
            // AuthenticationSubjectId, so a session can be stored with neither, one or both set.
            // The nchar(8) status columns are fixed length, so SQL Server stores a shorter value
            // padded with trailing spaces.
            migrationBuilder.CreateTable(
                name: "BioSessions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    SubscriptionId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    SubjectIdentifier = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: true),
                    CustomIdentifier = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: true),
                    IsDeviceOwner = table.Column<bool>(type: "bit", nullable: true),
                    RequestLanguage = table.Column<string>(type: "nvarchar(8)", maxLength: 8, nullable: false),
                    CreationTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModificationTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ExpirationTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    FutureStatusRevealScheduled = table.Column<bool>(type: "bit", nullable: false),
                    RequestIpAddress = table.Column<string>(type: "nvarchar(8)", maxLength: 8, nullable: true),
                    SupportPhone = table.Column<string>(type: "nvarchar(8)", maxLength: 8, nullable: true),
                    SupportEmail = table.Column<string>(type: "nvarchar(8)", maxLength: 8, nullable: true),
                    CompletionStatus = table.Column<string>(type: "nchar(8)", fixedLength: true, maxLength: 8, nullable: false),
                    ResultStatus = table.Column<string>(type: "nchar(8)", fixedLength: true, maxLength: 8, nullable: false),
                    EnrolledSubjectId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    AuthenticationSubjectId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    FutureStatusRevealed = table.Column<bool>(type: "bit", nullable: false),
                    JsonStorageBlobVersion = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BioSessions", x => x.Id);
                    // Restrict on both subject keys: a subject that any session names, as enrolled
                    // or as authenticated, can't be deleted while that session row still points at
                    // it.
                    table.ForeignKey(
                        name: "FK_BioSessions_BioSubjects_AuthenticationSubjectId",
                        column: x => x.AuthenticationSubjectId,
                        principalTable: "BioSubjects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_BioSessions_BioSubjects_EnrolledSubjectId",
                        column: x => x.EnrolledSubjectId,
                        principalTable: "BioSubjects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Cascade: deleting a subscription removes its sessions. Through the cascade
                    // added at the end, that also removes identification documents whose
                    // EnrollmentId names those sessions.
                    table.ForeignKey(
                        name: "FK_BioSessions_Subscriptions_SubscriptionId",
                        column: x => x.SubscriptionId,
                        principalTable: "Subscriptions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Created with only a primary key because SubjectId points at face subjects, which
            // point back here through CurrentFaceMapId. This table comes first so face subjects
            // can declare their key inline, and this one gets its key last.
            migrationBuilder.CreateTable(
                name: "FaceTecFaceMaps",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    SubjectId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    IsNecLicensed = table.Column<bool>(type: "bit", nullable: false),
                    DateCreatedUtc = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FaceTecFaceMaps", x => x.Id);
                });

            // Each face subject ties one BioSubjects row to the face-session row named by
            // EnrollmentId and to its current face map. The unique indexes below make the first
            // two links one-to-one.
            migrationBuilder.CreateTable(
                name: "FaceTecSubjects",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    BioSubjectId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    EnrollmentId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CurrentFaceMapId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    DateEnrolledUtc = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FaceTecSubjects", x => x.Id);
                    // Cascade: removing a BioSubjects row removes its face subject. The cascade
                    // added last then removes that face subject's face maps.
                    table.ForeignKey(
                        name: "FK_FaceTecSubjects_BioSubjects_BioSubjectId",
                        column: x => x.BioSubjectId,
                        principalTable: "BioSubjects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict: the face map a face subject marks current can't be deleted on its
                    // own while that pointer is set.
                    table.ForeignKey(
                        name: "FK_FaceTecSubjects_FaceTecFaceMaps_CurrentFaceMapId",
                        column: x => x.CurrentFaceMapId,
                        principalTable: "FaceTecFaceMaps",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Restrict: a face-session row named as a face subject's EnrollmentId can't be
                    // deleted while that face subject exists.
                    table.ForeignKey(
                        name: "FK_FaceTecSubjects_FaceTecSessions_EnrollmentId",
                        column: x => x.EnrollmentId,
                        principalTable: "FaceTecSessions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // These indexes cover the new link columns, so lookups and the key checks run when a
            // face subject or BioSessions row is deleted don't scan the face-session table.
            migrationBuilder.CreateIndex(
                name: "IX_FaceTecSessions_AuthenticationSubjectId",
                table: "FaceTecSessions",
                column: "AuthenticationSubjectId");

            migrationBuilder.CreateIndex(
                name: "IX_FaceTecSessions_BioSessionId",
                table: "FaceTecSessions",
                column: "BioSessionId");

            // Single-column replacement for the composite index dropped at the start.
            migrationBuilder.CreateIndex(
                name: "IX_FaceTecSessions_SubscriptionId",
                table: "FaceTecSessions",
                column: "SubscriptionId");

            // Unique but filtered to non-null values. An unfiltered unique index in SQL Server
            // allows only one NULL, so it couldn't be created once two existing attempts had no
            // hash. With the filter, any number of NULL rows pass, while a second attempt with the
            // same 32 bytes is rejected.
            migrationBuilder.CreateIndex(
                name: "IX_FaceTecAttempts_FaceScanHash",
                table: "FaceTecAttempts",
                column: "FaceScanHash",
                unique: true,
                filter: "\"FaceScanHash\" IS NOT NULL");

            // Independent of the face-scan index, so a value here may equal some face-scan value
            // without conflict.
            migrationBuilder.CreateIndex(
                name: "IX_FaceTecAttempts_IdScanHash",
                table: "FaceTecAttempts",
                column: "IdScanHash",
                unique: true,
                filter: "\"IdScanHash\" IS NOT NULL");

            // Both document indexes back the keys added at the end and make lookups by session or
            // by subject cheap.
            migrationBuilder.CreateIndex(
                name: "IX_BioIdentificationDocuments_EnrollmentId",
                table: "BioIdentificationDocuments",
                column: "EnrollmentId");

            migrationBuilder.CreateIndex(
                name: "IX_BioIdentificationDocuments_SubjectId",
                table: "BioIdentificationDocuments",
                column: "SubjectId");

            migrationBuilder.CreateIndex(
                name: "IX_BioSessions_AuthenticationSubjectId",
                table: "BioSessions",
                column: "AuthenticationSubjectId");

            migrationBuilder.CreateIndex(
                name: "IX_BioSessions_EnrolledSubjectId",
                table: "BioSessions",
                column: "EnrolledSubjectId");

            // Not unique, so the same subject identifier may appear in many sessions of one
            // subscription. SubscriptionId leads, so the index also serves filters on subscription
            // alone.
            migrationBuilder.CreateIndex(
                name: "IX_BioSessions_SubscriptionId_SubjectIdentifier",
                table: "BioSessions",
                columns: new[] { "SubscriptionId", "SubjectIdentifier" });

            // Filtered unique: a document is current for at most one subject, and subjects with
            // NULL here are unconstrained.
            migrationBuilder.CreateIndex(
                name: "IX_BioSubjects_CurrentIdentificationDocumentId",
                table: "BioSubjects",
                column: "CurrentIdentificationDocumentId",
                unique: true,
                filter: "[CurrentIdentificationDocumentId] IS NOT NULL");

            // Unique among live subjects only. A live "A" in subscription S blocks a second live
            // "A" in S. Once DateDeletedUtc is set on the first, a new "A" in S is accepted, and
            // deleted "A" rows may pile up.
            migrationBuilder.CreateIndex(
                name: "IX_BioSubjects_SubscriptionId_Identifier",
                table: "BioSubjects",
                columns: new[] { "SubscriptionId", "Identifier" },
                unique: true,
                filter: "\"DateDeletedUtc\" IS NULL");

            // A face subject may have many face maps. Only the one named by CurrentFaceMapId is
            // current.
            migrationBuilder.CreateIndex(
                name: "IX_FaceTecFaceMaps_SubjectId",
                table: "FaceTecFaceMaps",
                column: "SubjectId");

            // Unique: at most one face subject per BioSubjects row.
            migrationBuilder.CreateIndex(
                name: "IX_FaceTecSubjects_BioSubjectId",
                table: "FaceTecSubjects",
                column: "BioSubjectId",
                unique: true);

            // Filtered unique: a face map is current for at most one face subject, and NULL
            // pointers are unconstrained.
            migrationBuilder.CreateIndex(
                name: "IX_FaceTecSubjects_CurrentFaceMapId",
                table: "FaceTecSubjects",
                column: "CurrentFaceMapId",
                unique: true,
                filter: "[CurrentFaceMapId] IS NOT NULL");

            // Unique: a face-session row is the enrollment of at most one face subject.
            migrationBuilder.CreateIndex(
                name: "IX_FaceTecSubjects_EnrollmentId",
                table: "FaceTecSubjects",
                column: "EnrollmentId",
                unique: true);

            // Added only now because BioSessions didn't exist when BioSessionId was added.
            // Restrict means a BioSessions row can't be deleted while face sessions point at it.
            migrationBuilder.AddForeignKey(
                name: "FK_FaceTecSessions_BioSessions_BioSessionId",
                table: "FaceTecSessions",
                column: "BioSessionId",
                principalTable: "BioSessions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // This key targets the face-subject table, whereas the same-named column on
            // BioSessions targets BioSubjects. Restrict blocks deleting a face subject that face
            // sessions still name.
            migrationBuilder.AddForeignKey(
                name: "FK_FaceTecSessions_FaceTecSubjects_AuthenticationSubjectId",
                table: "FaceTecSessions",
                column: "AuthenticationSubjectId",
                principalTable: "FaceTecSubjects",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Cascade: deleting a BioSessions row deletes documents it enrolled. The delete is
            // blocked if a subject still marks one of those documents current, because that key is
            // Restrict.
            migrationBuilder.AddForeignKey(
                name: "FK_BioIdentificationDocuments_BioSessions_EnrollmentId",
                table: "BioIdentificationDocuments",
                column: "EnrollmentId",
                principalTable: "BioSessions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // Closes the subject/document cycle. A subject with any documents can't be deleted
            // until those documents are gone.
            migrationBuilder.AddForeignKey(
                name: "FK_BioIdentificationDocuments_BioSubjects_SubjectId",
                table: "BioIdentificationDocuments",
                column: "SubjectId",
                principalTable: "BioSubjects",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Closes the face-map cycle. Cascade means deleting a face subject deletes every face
            // map it owns.
            migrationBuilder.AddForeignKey(
                name: "FK_FaceTecFaceMaps_FaceTecSubjects_SubjectId",
                table: "FaceTecFaceMaps",
                column: "SubjectId",
                principalTable: "FaceTecSubjects",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }
    }
}

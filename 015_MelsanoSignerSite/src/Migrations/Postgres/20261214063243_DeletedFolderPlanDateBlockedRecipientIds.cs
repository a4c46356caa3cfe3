/*
 * Adds Documents.DeletedFromFolderId and BillingPlans.CreationDate, and switches the
 * BlockedRecipients key from uuid to an integer identity. Because the key column is rebuilt rather
 * than converted, existing rows keep none of their old Id values in either direction. Down drops
 * both added columns and rebuilds the key as a uuid again.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Melsano.Signer.Site.Migrations.Postgres
{
    /// <inheritdoc />
    public partial class DeletedFolderPlanDateBlockedRecipientIds : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // This is a plain nullable uuid with no foreign key, so the database does not check
            // that it names an existing folder.
            migrationBuilder.AddColumn<Guid>(
                name: "DeletedFromFolderId",
                table: "Documents",
                type: "uuid",
                nullable: true);

            // PostgreSQL casts no uuid to integer: the key column is replaced (blocked recipients get new ids).
            migrationBuilder.DropPrimaryKey(
                name: "PK_BlockedRecipients",
                table: "BlockedRecipients");

            // Dropping the column discards the old uuid ids. The primary key had to be dropped
            // first because it is built on this column.
            migrationBuilder.DropColumn(
                name: "Id",
                table: "BlockedRecipients");

            // Identity by default numbers the existing rows as the column is added, and later
            // inserts may still supply an explicit Id.
            migrationBuilder.AddColumn<int>(
                name: "Id",
                table: "BlockedRecipients",
                type: "integer",
                nullable: false)
                .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn);

            migrationBuilder.AddPrimaryKey(
                name: "PK_BlockedRecipients",
                table: "BlockedRecipients",
                column: "Id");

            // The column is non-nullable, so every existing billing plan receives the default,
            // which is the minimum DateTimeOffset at a zero offset.
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "CreationDate",
                table: "BillingPlans",
                type: "timestamp with time zone",
                nullable: false,
                defaultValue: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)));
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "DeletedFromFolderId",
                table: "Documents");

            migrationBuilder.DropColumn(
                name: "CreationDate",
                table: "BillingPlans");

            migrationBuilder.DropPrimaryKey(
                name: "PK_BlockedRecipients",
                table: "BlockedRecipients");

            migrationBuilder.DropColumn(
                name: "Id",
                table: "BlockedRecipients");

            // gen_random_uuid() fills existing rows with new random uuids, not the ids that Up
            // dropped.
            migrationBuilder.AddColumn<Guid>(
                name: "Id",
                table: "BlockedRecipients",
                type: "uuid",
                nullable: false,
                defaultValueSql: "gen_random_uuid()");

            migrationBuilder.AddPrimaryKey(
                name: "PK_BlockedRecipients",
                table: "BlockedRecipients",
                column: "Id");
        }
    }
}

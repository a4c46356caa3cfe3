/*
 * Changes the PostgreSQL schema behind PostgresDbContext so orders can record video identification
 * data and certificate types can carry a flag that enables it. Up adds six columns to Orders and
 * one to CertificateTypes, and Down removes the same seven. EF Core runs Up when it applies this
 * migration and Down when it rolls it back. The migration ID in the attribute sets where it falls
 * in the migration order.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Melsano.AmpliaRegNg.Site.Entities;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    /// <inheritdoc />
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20251028210537_AddedOrderVideoIdentification")]
    public partial class AddedOrderVideoIdentification : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A NOT NULL column cannot be added to a table that already has rows unless it has a
            // default, so every existing order gets false here.
            migrationBuilder.AddColumn<bool>(
                name: "IssuerAcceptedVideoIdentificationTerms",
                table: "Orders",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // This column and the three uuid and timestamp columns after it are nullable and have
            // no default, so existing orders read null until the application sets them.
            migrationBuilder.AddColumn<DateTime>(
                name: "LastResendOtpDateUtc",
                table: "Orders",
                type: "timestamp with time zone",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "VideoIdentificationBlobId",
                table: "Orders",
                type: "uuid",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "VideoIdentificationReportBlobId",
                table: "Orders",
                type: "uuid",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "VideoIdentificationSessionId",
                table: "Orders",
                type: "uuid",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "VideoIdentificationValidationQueueEnterDateUtc",
                table: "Orders",
                type: "timestamp with time zone",
                nullable: true);

            // The same default-false rule applies here, so every existing certificate type starts
            // with the flag unset.
            migrationBuilder.AddColumn<bool>(
                name: "AllowVideoIdentification",
                table: "CertificateTypes",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a column deletes any values stored in it, so rolling back loses all video
            // identification data recorded since Up ran.
            migrationBuilder.DropColumn(
                name: "IssuerAcceptedVideoIdentificationTerms",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "LastResendOtpDateUtc",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "VideoIdentificationBlobId",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "VideoIdentificationReportBlobId",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "VideoIdentificationSessionId",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "VideoIdentificationValidationQueueEnterDateUtc",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "AllowVideoIdentification",
                table: "CertificateTypes");
        }
    }
}

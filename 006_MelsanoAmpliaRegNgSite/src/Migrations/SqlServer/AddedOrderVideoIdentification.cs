/*
 * Adds video-identification columns to the Orders and CertificateTypes tables when the migration
 * is applied, and removes the same columns when it is rolled back. Up and Down list the same
 * columns in the same order, so the two stay symmetric.
 */
using System;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20251028210501_AddedOrderVideoIdentification")]
    public partial class AddedOrderVideoIdentification : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is NOT NULL, so SQL Server needs the default false to fill existing
            // Orders rows when the column is added; without it the change would fail on a
            // populated table.
            migrationBuilder.AddColumn<bool>(
                name: "IssuerAcceptedVideoIdentificationTerms",
                table: "Orders",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // This is nullable with no default, so existing orders get NULL here, as they do in
            // the later nullable columns.
            migrationBuilder.AddColumn<DateTime>(
                name: "LastResendOtpDateUtc",
                table: "Orders",
                type: "datetime2",
                nullable: true);

            // The Guid columns are nullable uniqueidentifier, so an order without video data keeps
            // NULL rather than an all-zero Guid.
            migrationBuilder.AddColumn<Guid>(
                name: "VideoIdentificationBlobId",
                table: "Orders",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "VideoIdentificationReportBlobId",
                table: "Orders",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "VideoIdentificationSessionId",
                table: "Orders",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "VideoIdentificationValidationQueueEnterDateUtc",
                table: "Orders",
                type: "datetime2",
                nullable: true);

            // This targets CertificateTypes, not Orders; the default false leaves every existing
            // certificate type with the flag off until it is changed.
            migrationBuilder.AddColumn<bool>(
                name: "AllowVideoIdentification",
                table: "CertificateTypes",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back deletes these columns along with any values stored in them. This
            // migration puts no index or key on them, so the drop order does not matter.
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

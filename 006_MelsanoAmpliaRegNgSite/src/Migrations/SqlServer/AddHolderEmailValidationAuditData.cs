/*
 * Adds two nullable columns to the SQL Server schema, a UTC verification timestamp on Holders and
 * an email address on EventData, and drops them again on rollback, with Down undoing each change
 * made in Up.
 */
using System;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20261007145757_AddHolderEmailValidationAuditData")]
    public partial class AddHolderEmailValidationAuditData : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing Holders rows need no default, and they keep null here after
            // the upgrade.
            migrationBuilder.AddColumn<DateTime>(
                name: "EmailAddressVerificationDateUtc",
                table: "Holders",
                type: "datetime2",
                nullable: true);

            // The declared type and maxLength both fix the limit at 200 characters.
            migrationBuilder.AddColumn<string>(
                name: "EmailAddress",
                table: "EventData",
                type: "nvarchar(200)",
                maxLength: 200,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards any values stored in these columns, so rollback loses that data.
            migrationBuilder.DropColumn(
                name: "EmailAddressVerificationDateUtc",
                table: "Holders");

            migrationBuilder.DropColumn(
                name: "EmailAddress",
                table: "EventData");
        }
    }
}

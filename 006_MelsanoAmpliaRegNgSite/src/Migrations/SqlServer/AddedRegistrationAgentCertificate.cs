/*
 * Adds two certificate columns to the RegistrationAgents table on SQL Server when applied, and
 * drops both again when rolled back.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Melsano.AmpliaRegNg.Site.Entities;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20251015144610_AddedRegistrationAgentCertificate")]
    public partial class AddedRegistrationAgentCertificate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so the default is needed to fill rows that already
            // exist; every existing agent starts with false.
            migrationBuilder.AddColumn<bool>(
                name: "CertificateApproved",
                table: "RegistrationAgents",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // This column is nullable and has no default, so existing rows hold NULL until a blob
            // id is stored.
            migrationBuilder.AddColumn<Guid>(
                name: "CertificateBlobId",
                table: "RegistrationAgents",
                type: "uniqueidentifier",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards their stored values, so applying Up again brings back
            // only false and NULL.
            migrationBuilder.DropColumn(
                name: "CertificateApproved",
                table: "RegistrationAgents");

            migrationBuilder.DropColumn(
                name: "CertificateBlobId",
                table: "RegistrationAgents");
        }
    }
}

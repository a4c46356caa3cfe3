/*
 * Postgres schema migration that adds two columns to the RegistrationAgents table in Up and
 * removes both again in Down.
 */
using System;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres;

/// <inheritdoc />
[DbContext(typeof(PostgresDbContext))]
[Migration("20251015144640_AddedRegistrationAgentCertificate")]
public partial class AddedRegistrationAgentCertificate : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The column is non-nullable, so rows already in the table need a value; the default of
        // false fills each of them.
        migrationBuilder.AddColumn<bool>(
            name: "CertificateApproved",
            table: "RegistrationAgents",
            type: "boolean",
            nullable: false,
            defaultValue: false);

        // The column is nullable, so existing rows simply get null and no default is needed.
        migrationBuilder.AddColumn<Guid>(
            name: "CertificateBlobId",
            table: "RegistrationAgents",
            type: "uuid",
            nullable: true);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping this column discards every stored approval flag.
        migrationBuilder.DropColumn(
            name: "CertificateApproved",
            table: "RegistrationAgents");

        // Dropping this column discards the stored blob ids.
        migrationBuilder.DropColumn(
            name: "CertificateBlobId",
            table: "RegistrationAgents");
    }
}

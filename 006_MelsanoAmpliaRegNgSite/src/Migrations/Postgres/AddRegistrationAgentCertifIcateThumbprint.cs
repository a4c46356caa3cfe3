/*
 * Adds a nullable CertificateThumbprint text column, capped at 64 characters, to the
 * RegistrationAgents table for the Postgres context, and removes it again when the migration is
 * rolled back.
 */
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    /// <inheritdoc />
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20260619145438_AddRegistrationAgentCertifIcateThumbprint")]
    public partial class AddRegistrationAgentCertifIcateThumbprint : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable with no default, so rows already in RegistrationAgents simply get null and
            // the column can be added to a populated table.
            migrationBuilder.AddColumn<string>(
                name: "CertificateThumbprint",
                table: "RegistrationAgents",
                type: "character varying(64)",
                maxLength: 64,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back deletes every stored thumbprint value along with the column.
            migrationBuilder.DropColumn(
                name: "CertificateThumbprint",
                table: "RegistrationAgents");
        }
    }
}

/*
 * Entity Framework Core migration for the PostgreSQL context that adds a CloudCertificatesOnly
 * flag to the SignatureSessions table and removes it again on rollback.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Melsano.TelreTo.Site.Entities;
using Npgsql.EntityFrameworkCore.PostgreSQL;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    /// <inheritdoc />
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20260828161149_AddCloudCertificatesOnly")]
    public partial class AddCloudCertificatesOnly : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so the default of false fills every existing session row
            // when the migration is applied.
            migrationBuilder.AddColumn<bool>(
                name: "CloudCertificatesOnly",
                table: "SignatureSessions",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards the flag values sessions held; applying Up again restores the
            // column with false for all rows.
            migrationBuilder.DropColumn(
                name: "CloudCertificatesOnly",
                table: "SignatureSessions");
        }
    }
}

/*
 * An EF Core migration for the Postgres context that adds a required boolean AllowOnlineIssuance
 * column to CertificateTypes, and drops it again on rollback.
 */
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20261027184459_AddCertificateTypeAllowOnlineIssuance")]
    public partial class AddCertificateTypeAllowOnlineIssuance : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so existing rows need a value; the false default leaves
            // every existing certificate type without online issuance.
            migrationBuilder.AddColumn<bool>(
                name: "AllowOnlineIssuance",
                table: "CertificateTypes",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any values stored in this column are lost when it is dropped.
            migrationBuilder.DropColumn(
                name: "AllowOnlineIssuance",
                table: "CertificateTypes");
        }
    }
}

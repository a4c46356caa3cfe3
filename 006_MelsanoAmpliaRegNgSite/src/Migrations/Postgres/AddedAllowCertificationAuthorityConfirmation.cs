/*
 * Adds a non-nullable boolean AllowCertificationAuthorityConfirmation column to the
 * RegistrationAgents table in the Postgres schema, and drops it on rollback.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20251023194741_AddedAllowCertificationAuthorityConfirmation")]
    public partial class AddedAllowCertificationAuthorityConfirmation : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The false default fills existing rows, so the column can be NOT NULL without a
            // separate backfill.
            migrationBuilder.AddColumn<bool>(
                name: "AllowCertificationAuthorityConfirmation",
                table: "RegistrationAgents",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Stored values are lost here; re-running Up resets every row to false.
            migrationBuilder.DropColumn(
                name: "AllowCertificationAuthorityConfirmation",
                table: "RegistrationAgents");
        }
    }
}

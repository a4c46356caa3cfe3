/*
 * EF Core migration for the Postgres context that adds a non-nullable boolean
 * CloudCertificatesOnly column to both TenantMetadatas and PlanMetadatas; Down drops the same two
 * columns, reversing Up.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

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
            // Because the column is non-nullable, the default of false is written into every
            // existing tenant row when the column is added.
            migrationBuilder.AddColumn<bool>(
                name: "CloudCertificatesOnly",
                table: "TenantMetadatas",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // The plan table gets the same column and the same false default for its existing
            // rows.
            migrationBuilder.AddColumn<bool>(
                name: "CloudCertificatesOnly",
                table: "PlanMetadatas",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any stored flags, so running Up again resets every row
            // to false.
            migrationBuilder.DropColumn(
                name: "CloudCertificatesOnly",
                table: "TenantMetadatas");

            migrationBuilder.DropColumn(
                name: "CloudCertificatesOnly",
                table: "PlanMetadatas");
        }
    }
}

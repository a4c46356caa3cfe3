/*
 * EF Core migration that adds a non-nullable bit column AllowOnlineIssuance to CertificateTypes on
 * SQL Server, and removes it on rollback.
 */
#nullable disable

using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20261027184416_AddCertificateTypeAllowOnlineIssuance")]
    public partial class AddCertificateTypeAllowOnlineIssuance : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, existing rows are filled with the default false.
            migrationBuilder.AddColumn<bool>(
                name: "AllowOnlineIssuance",
                table: "CertificateTypes",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any stored values; reapplying Up restores it as false
            // everywhere.
            migrationBuilder.DropColumn(
                name: "AllowOnlineIssuance",
                table: "CertificateTypes");
        }
    }
}

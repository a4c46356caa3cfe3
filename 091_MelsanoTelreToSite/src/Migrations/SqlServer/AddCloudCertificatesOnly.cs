/*
 * Entity Framework Core migration for the SQL Server context that adds a non-nullable
 * CloudCertificatesOnly bit column to SignatureSessions and removes it on rollback.
 */
namespace Melsano.TelreTo.Site.Migrations.SqlServer {
    using Entities;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20260828161108_AddCloudCertificatesOnly")]
    public partial class AddCloudCertificatesOnly : Migration {

        protected override void Up(MigrationBuilder migrationBuilder) {
            // Existing rows get false, because a non-nullable column needs a value when added to a
            // populated table.
            migrationBuilder.AddColumn<bool>(
                name: "CloudCertificatesOnly",
                table: "SignatureSessions",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        protected override void Down(MigrationBuilder migrationBuilder) {
            // Dropping the column discards all stored flags, and re-running Up restores every row
            // as false.
            migrationBuilder.DropColumn(
                name: "CloudCertificatesOnly",
                table: "SignatureSessions");
        }
    }
}

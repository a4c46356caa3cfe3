/*
 * EF Core migration for the SQL Server context that adds a nullable DoctorApprovalDate column to
 * Orders in Up and removes it again in Down.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(Entities.SqlServerDbContext))]
    [Migration("20260128172646_AddOrdersApprovalDate")]
    public partial class AddOrdersApprovalDate : Migration
    {
        /// <summary>
        /// Migration.
        /// </summary>
        /// <param name="migrationBuilder">Migration builder.</param>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing order rows get NULL and no default value is needed.
            migrationBuilder.AddColumn<DateTime>(
                name: "DoctorApprovalDate",
                table: "Orders",
                type: "datetime2",
                nullable: true);
        }

        /// <summary>
        /// Revert migration.
        /// </summary>
        /// <param name="migrationBuilder">Migration builder.</param>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any approval dates stored since Up ran. The name and
            // table must match those in Up.
            migrationBuilder.DropColumn(
                name: "DoctorApprovalDate",
                table: "Orders");
        }
    }
}

/*
 * Adds a non-nullable boolean column to the RegistrationAgents table of the SQL Server context;
 * rolling back removes it, so Up and Down undo each other.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(Entities.SqlServerDbContext))]
    [Migration("20251023194710_AddedAllowCertificationAuthorityConfirmation")]
    public partial class AddedAllowCertificationAuthorityConfirmation : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default of false fills existing rows, which a non-nullable column needs when it
            // is added.
            migrationBuilder.AddColumn<bool>(
                name: "AllowCertificationAuthorityConfirmation",
                table: "RegistrationAgents",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards its stored values, and reapplying Up resets every row
            // to false.
            migrationBuilder.DropColumn(
                name: "AllowCertificationAuthorityConfirmation",
                table: "RegistrationAgents");
        }
    }
}

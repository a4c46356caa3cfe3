/*
 * Adds a non-nullable bit column named FromPreValidation to the SQL Server DocumentValidations
 * table when applied, and drops it again when rolled back.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20261022171558_AddDocumentValidationFromPreValidation")]
    public partial class AddDocumentValidationFromPreValidation : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default of false fills every existing row, which the NOT NULL column needs in
            // order to be added to a table that already holds data.
            migrationBuilder.AddColumn<bool>(
                name: "FromPreValidation",
                table: "DocumentValidations",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards every stored flag value. Reapplying Up resets all rows to
            // false.
            migrationBuilder.DropColumn(
                name: "FromPreValidation",
                table: "DocumentValidations");
        }
    }
}

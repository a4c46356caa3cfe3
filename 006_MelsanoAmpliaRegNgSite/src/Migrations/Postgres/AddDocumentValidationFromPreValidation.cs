/*
 * Adds a non-nullable boolean FromPreValidation column to the DocumentValidations table in the
 * Postgres schema and removes it again on rollback, so Down exactly reverses Up.
 */
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    /// <inheritdoc />
    [DbContext(typeof(PostgresDbContext))]
    [Migration( "20261022171639_AddDocumentValidationFromPreValidation" )]
    public partial class AddDocumentValidationFromPreValidation : Migration
    {
        /// <inheritdoc />
        protected override void Up( MigrationBuilder migrationBuilder )
        {
            // The false default fills every existing row, which a non-nullable column needs to be
            // added to a table that already holds data.
            migrationBuilder.AddColumn<bool>(
                name: "FromPreValidation",
                table: "DocumentValidations",
                type: "boolean",
                nullable: false,
                defaultValue: false );
        }

        /// <inheritdoc />
        protected override void Down( MigrationBuilder migrationBuilder )
        {
            // Dropping the column discards any flags stored in it, so rolling back and reapplying
            // resets every row to false.
            migrationBuilder.DropColumn(
                name: "FromPreValidation",
                table: "DocumentValidations" );
        }
    }
}

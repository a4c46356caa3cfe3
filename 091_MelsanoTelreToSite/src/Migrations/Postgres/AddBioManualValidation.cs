/*
 * Reverts the bio manual validation schema change. Down drops four tables and the
 * BioManualValidationsEnabled column from Subscriptions, so rolling back discards any data stored
 * in them.
 */
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    public partial class AddBioManualValidation : Migration
    {
        /// <summary>
        /// Runs when this migration is rolled back. The tables are dropped one by one in the listed
        /// order, and the Subscriptions column is removed last.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "BioManualValidationAnalyses");

            migrationBuilder.DropTable(
                name: "BioManualValidationAnalystStatusChanges");

            migrationBuilder.DropTable(
                name: "BioManualValidations");

            migrationBuilder.DropTable(
                name: "BioManualValidationAnalysts");

            // The Subscriptions table itself stays; only this column and its values are removed.
            migrationBuilder.DropColumn(
                name: "BioManualValidationsEnabled",
                table: "Subscriptions");
        }
    }
}

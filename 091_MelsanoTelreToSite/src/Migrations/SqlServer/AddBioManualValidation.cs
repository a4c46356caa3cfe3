/*
 * Rolls the database schema back by dropping four BioManualValidation tables and the
 * BioManualValidationsEnabled column from Subscriptions, discarding every row and value they hold.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class AddBioManualValidation : Migration
    {
        /// <inheritdoc />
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

            // Only this column is removed from Subscriptions; the table itself and its other
            // columns stay in place.
            migrationBuilder.DropColumn(
                name: "BioManualValidationsEnabled",
                table: "Subscriptions");
        }
    }
}

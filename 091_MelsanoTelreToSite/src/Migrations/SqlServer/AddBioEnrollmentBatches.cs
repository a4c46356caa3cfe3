/*
 * Undoes the batch-enrollment schema in an Entity Framework Core migration's Down step by dropping
 * its three tables in a fixed order.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class AddBioEnrollmentBatches : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The failures table goes first, so no remaining table can still reference the entry
            // rows being dropped next, if such a foreign key exists.
            migrationBuilder.DropTable(
                name: "BioEnrollmentBatchEntriesFailures");

            migrationBuilder.DropTable(
                name: "BioEnrollmentBatchEntries");

            // The batches table is dropped last.
            migrationBuilder.DropTable(
                name: "BioEnrollmentBatches");
        }
    }
}

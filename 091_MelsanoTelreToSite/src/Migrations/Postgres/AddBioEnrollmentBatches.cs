/*
 * Reverts the bio enrollment batch schema on PostgreSQL by dropping its three tables, entry
 * failures first and batches last.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1861

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    public partial class AddBioEnrollmentBatches : Migration
    {
        /// <summary>
        /// Runs on rollback; each DropTable removes a table together with all of its rows.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "BioEnrollmentBatchEntriesFailures");

            migrationBuilder.DropTable(
                name: "BioEnrollmentBatchEntries");

            migrationBuilder.DropTable(
                name: "BioEnrollmentBatches");
        }
    }
}

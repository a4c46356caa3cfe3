/*
 * Renames two columns on the Orders table for the Postgres context, from the IdCapture names to
 * the DocumentMatch names, keeping the column data. Down applies the exact reverse renames so a
 * rollback restores the earlier schema.
 */
#nullable disable

using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    /// <inheritdoc />
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20261007163304_RenamePreValidationDocumentMatchColumns")]
    public partial class RenamePreValidationDocumentMatchColumns : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.RenameColumn(
                name: "PreValidationIdCaptureSessionId",
                table: "Orders",
                newName: "PreValidationDocumentMatchSessionId");

            // Unlike the session id column, this one also drops the word Session, so the new name
            // is not a simple word swap.
            migrationBuilder.RenameColumn(
                name: "PreValidationIdCaptureSessionCount",
                table: "Orders",
                newName: "PreValidationDocumentMatchCount");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down has to name the columns exactly as Up left them, or the rollback cannot find
            // them.
            migrationBuilder.RenameColumn(
                name: "PreValidationDocumentMatchSessionId",
                table: "Orders",
                newName: "PreValidationIdCaptureSessionId");

            migrationBuilder.RenameColumn(
                name: "PreValidationDocumentMatchCount",
                table: "Orders",
                newName: "PreValidationIdCaptureSessionCount");
        }
    }
}

/*
 * Renames two columns of the Orders table, a pre-validation session id and a count, from
 * ID-capture names to document-match names, and Down maps each back.
 */
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20261007163223_RenamePreValidationDocumentMatchColumns")]
    public partial class RenamePreValidationDocumentMatchColumns : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Renaming rather than dropping and re-adding keeps each order's stored values.
            migrationBuilder.RenameColumn(
                name: "PreValidationIdCaptureSessionId",
                table: "Orders",
                newName: "PreValidationDocumentMatchSessionId");

            // The new count name also drops the word Session, so Down must use exactly this name.
            migrationBuilder.RenameColumn(
                name: "PreValidationIdCaptureSessionCount",
                table: "Orders",
                newName: "PreValidationDocumentMatchCount");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Each name here must equal a newName in Up, or rollback targets a missing column.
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

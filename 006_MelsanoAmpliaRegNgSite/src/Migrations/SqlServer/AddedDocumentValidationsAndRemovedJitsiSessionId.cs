/*
 * Rolls the database schema back for this migration through EF Core's Down step: it drops the
 * DocumentValidations table, several EventData columns and a CertificateTypes flag, re-adds two
 * nullable text columns, and then rewrites one SubtypeCode value in HolderFiles with raw SQL.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class AddedDocumentValidationsAndRemovedJitsiSessionId : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table discards every row it holds, and nothing here copies them
            // elsewhere first.
            migrationBuilder.DropTable(
                name: "DocumentValidations");

            // Each EventData column is dropped with its own call, so the values stored in them are
            // lost on rollback.
            migrationBuilder.DropColumn(
                name: "AcertpixAnaliseId",
                table: "EventData");

            migrationBuilder.DropColumn(
                name: "AcertpixDocumentoscopiaScore",
                table: "EventData");

            migrationBuilder.DropColumn(
                name: "AcertpixMotivoTexto",
                table: "EventData");

            migrationBuilder.DropColumn(
                name: "AcertpixProduct",
                table: "EventData");

            migrationBuilder.DropColumn(
                name: "AcertpixSimilarity",
                table: "EventData");

            migrationBuilder.DropColumn(
                name: "AcertpixStatus",
                table: "EventData");

            migrationBuilder.DropColumn(
                name: "AcertpixStatusName",
                table: "EventData");

            migrationBuilder.DropColumn(
                name: "ValidationsStepEnabled",
                table: "CertificateTypes");

            // The restored columns come back nullable and empty, so existing rows get null rather
            // than their earlier values.
            migrationBuilder.AddColumn<string>(
                name: "SessionId",
                table: "VideoConferences",
                type: "nvarchar(100)",
                maxLength: 100,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ValidationTypeCode",
                table: "HolderFiles",
                type: "nvarchar(8)",
                maxLength: 8,
                nullable: true);

            // Rows marked CNH_QR are merged into CNH, so after rollback the two can no longer be
            // told apart.
            migrationBuilder.Sql(@"
				UPDATE ""HolderFiles""
				SET ""SubtypeCode"" = 'CNH'
				WHERE ""SubtypeCode"" = 'CNH_QR'
			");
        }
    }
}

/*
 * Rolls back the document-validation schema: Down drops the DocumentValidations table, the
 * Acertpix columns on EventData and the ValidationsStepEnabled flag on CertificateTypes, then
 * restores HolderFiles.ValidationTypeCode and maps subtype CNH_QR back to CNH.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
	/// <inheritdoc />
	public partial class AddedDocumentValidations : Migration
	{
		/// <inheritdoc />
		protected override void Down(MigrationBuilder migrationBuilder)
		{
			// Dropping the table discards every stored validation row; nothing here keeps them.
			migrationBuilder.DropTable(
				name: "DocumentValidations");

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

			// Re-added as nullable, so existing HolderFiles rows get null rather than their
			// earlier codes.
			migrationBuilder.AddColumn<string>(
				name: "ValidationTypeCode",
				table: "HolderFiles",
				type: "character varying(8)",
				maxLength: 8,
				nullable: true);

			// Every CNH_QR row becomes CNH, so after rollback the two can no longer be told apart.
			migrationBuilder.Sql(@"
				UPDATE ""HolderFiles"" hf 
				SET ""SubtypeCode"" = 'CNH'
				WHERE hf.""SubtypeCode"" = 'CNH_QR'
			");
		}
	}
}

/*
 * Migrates the Orders table: Up adds a nullable CnhUploaded flag, fills it for BrazilOrder rows
 * from their holder's files, and adds six single-column indexes on date columns. Down removes the
 * indexes and then the column.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Melsano.Spa.Engine;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
	[DbContext(typeof(SqlServerDbContext))]
	[Migration("20260401163536_AddBrazilOrderCnhUploaded")]
	public partial class AddBrazilOrderCnhUploaded :
		Migration {

		protected override void Up(
			MigrationBuilder migrationBuilder
		) {
			// The column is nullable, so rows of other order types stay NULL; only BrazilOrder
			// rows get a value below.
			migrationBuilder.AddColumn<bool>(
				name: "CnhUploaded",
				table: "Orders",
				type: "bit",
				nullable: true );

			// This runs first so every BrazilOrder row starts at false. The next statement then
			// sets true only on rows with a matching file, leaving no Brazil row NULL.
			migrationBuilder.Sql(@"
				UPDATE ""Orders""
				SET ""CnhUploaded"" = '0'
				WHERE ""Discriminator"" = 'BrazilOrder'
			");

			// The subtype is stored in encoded form, so the same encoding is applied here to
			// compare against HolderFiles.SubtypeCode.
			var encodedSubtype = EnumEncoding.GetCode( HolderFileSubtypes.CNH );

			// An order becomes true when any file of its holder has the CNH code. Several such
			// files still yield one true.
			migrationBuilder.Sql($@"
				UPDATE o
				SET ""CnhUploaded"" = '1'
				FROM ""Orders"" o
				WHERE ""Discriminator"" = 'BrazilOrder'
					AND EXISTS (
						SELECT 1
						FROM ""HolderFiles"" f
						WHERE f.""HolderId"" = o.""HolderId""
						AND f.""SubtypeCode"" = '{encodedSubtype}'
					);
			");

			migrationBuilder.CreateIndex(
				name: "IX_Orders_ApprovalDateUtc",
				table: "Orders",
				column: "ApprovalDateUtc" );

			migrationBuilder.CreateIndex(
				name: "IX_Orders_CertificateValidityEndDateUtc",
				table: "Orders",
				column: "CertificateValidityEndDateUtc" );

			migrationBuilder.CreateIndex(
				name: "IX_Orders_ConfirmationDateUtc",
				table: "Orders",
				column: "ConfirmationDateUtc" );

			migrationBuilder.CreateIndex(
				name: "IX_Orders_IssueDateUtc",
				table: "Orders",
				column: "IssueDateUtc" );

			migrationBuilder.CreateIndex(
				name: "IX_Orders_RevocationDateUtc",
				table: "Orders",
				column: "RevocationDateUtc" );

			migrationBuilder.CreateIndex(
				name: "IX_Orders_ValidationDateUtc",
				table: "Orders",
				column: "ValidationDateUtc" );
		}

		protected override void Down(
			MigrationBuilder migrationBuilder
		) {
			// Indexes go first, then the column; the backfilled flags are lost.
			migrationBuilder.DropIndex(
				name: "IX_Orders_ApprovalDateUtc",
				table: "Orders");

			migrationBuilder.DropIndex(
				name: "IX_Orders_CertificateValidityEndDateUtc",
				table: "Orders");

			migrationBuilder.DropIndex(
				name: "IX_Orders_ConfirmationDateUtc",
				table: "Orders");

			migrationBuilder.DropIndex(
				name: "IX_Orders_IssueDateUtc",
				table: "Orders");

			migrationBuilder.DropIndex(
				name: "IX_Orders_RevocationDateUtc",
				table: "Orders");

			migrationBuilder.DropIndex(
				name: "IX_Orders_ValidationDateUtc",
				table: "Orders");

			migrationBuilder.DropColumn(
				name: "CnhUploaded",
				table: "Orders");
		}
	}
}

/*
 * Entity Framework Core migration for PostgreSQL that adds a nullable boolean CnhUploaded column
 * to Orders, backfills it for BrazilOrder rows from existing HolderFiles, and indexes six date
 * columns. Up must add the column before the two UPDATE statements run, and Down removes the
 * indexes and then the column.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres {

	/// <inheritdoc />
	[DbContext(typeof(Entities.PostgresDbContext))]
	[Migration("20260401163614_AddBrazilOrderCnhUploaded")]
	public partial class AddBrazilOrderCnhUploaded : Migration {

		/// <inheritdoc />
		protected override void Up(MigrationBuilder migrationBuilder) {
			// Nullable, so rows whose Discriminator is not BrazilOrder stay NULL after the
			// backfill.
			migrationBuilder.AddColumn<bool>(
				name: "CnhUploaded",
				table: "Orders",
				type: "boolean",
				nullable: true);
			// Marks every BrazilOrder as false first, so the next statement only has to switch
			// matching rows to true; PostgreSQL reads '0' and '1' as boolean literals.
			migrationBuilder.Sql(@"
				UPDATE ""Orders""
				SET ""CnhUploaded"" = '0'
				WHERE ""Discriminator"" = 'BrazilOrder'
			");
			// The code is computed when the migration runs and is written into the SQL text below.
			var tipoCnh = EnumEncoding.GetCode(HolderFileSubtypes.BrazilCnh);
			// EXISTS sets the flag once per order, even when the holder has several files of that
			// subtype.
			migrationBuilder.Sql($@"
				UPDATE ""Orders"" o
				SET ""CnhUploaded"" = '1'
				WHERE ""Discriminator"" = 'BrazilOrder'
					AND EXISTS (
						SELECT 1
						FROM ""HolderFiles"" f
						WHERE f.""HolderId"" = o.""HolderId""
						AND f.""SubtypeCode"" = '{tipoCnh}'
					);
			");
			// These indexes do not depend on CnhUploaded.
			migrationBuilder.CreateIndex(
				name: "IX_Orders_ApprovalDateUtc",
				table: "Orders",
				column: "ApprovalDateUtc");

			migrationBuilder.CreateIndex(
				name: "IX_Orders_CertificateValidityEndDateUtc",
				table: "Orders",
				column: "CertificateValidityEndDateUtc");

			migrationBuilder.CreateIndex(
				name: "IX_Orders_ConfirmationDateUtc",
				table: "Orders",
				column: "ConfirmationDateUtc");

			migrationBuilder.CreateIndex(
				name: "IX_Orders_IssueDateUtc",
				table: "Orders",
				column: "IssueDateUtc");

			migrationBuilder.CreateIndex(
				name: "IX_Orders_RevocationDateUtc",
				table: "Orders",
				column: "RevocationDateUtc");

			migrationBuilder.CreateIndex(
				name: "IX_Orders_ValidationDateUtc",
				table: "Orders",
				column: "ValidationDateUtc");
		}

		/// <inheritdoc />
		protected override void Down(MigrationBuilder migrationBuilder) {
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
			// Dropping the column discards the backfilled values.
			migrationBuilder.DropColumn(
				name: "CnhUploaded",
				table: "Orders");
		}
	}
}

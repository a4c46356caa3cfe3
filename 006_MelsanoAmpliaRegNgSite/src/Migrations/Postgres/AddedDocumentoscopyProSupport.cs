/*
 * EF Core migration for PostgreSQL that adds three nullable columns (an order timestamp, a part
 * code on holder files, and a validation-to-holder-file link with its index and foreign key) and
 * then rewrites existing rows. Combined holder-file subtype codes are split into a base subtype
 * plus a part code, and one order status code is renamed. Down reverses the row changes first,
 * then removes the foreign key, index and columns.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
	public partial class AddedDocumentoscopyProSupport : Migration
	{
		protected override void Up(MigrationBuilder migrationBuilder)
		{
			// Nullable, so existing orders get no value and need no default.
			migrationBuilder.AddColumn<DateTime>(
				name: "LastResourceUpdateDateUtc",
				table: "Orders",
				type: "timestamp with time zone",
				nullable: true);

			// Three characters are enough for every part code the SQL below writes: F, B, QR, D
			// and C.
			migrationBuilder.AddColumn<string>(
				name: "DocumentPartCode",
				table: "HolderFiles",
				type: "character varying(3)",
				maxLength: 3,
				nullable: true);

			migrationBuilder.AddColumn<Guid>(
				name: "DocumentQRCodeId",
				table: "DocumentValidations",
				type: "uuid",
				nullable: true);

			// The index and foreign key both use the new column, so they are added after it.
			migrationBuilder.CreateIndex(
				name: "IX_DocumentValidations_DocumentQRCodeId",
				table: "DocumentValidations",
				column: "DocumentQRCodeId");

			// Points each validation's QR-code reference at a HolderFiles row by its Id; null
			// stays allowed.
			migrationBuilder.AddForeignKey(
				name: "FK_DocumentValidations_HolderFiles_DocumentQRCodeId",
				table: "DocumentValidations",
				column: "DocumentQRCodeId",
				principalTable: "HolderFiles",
				principalColumn: "Id");

			// Runs after the columns exist because it writes DocumentPartCode. For example, a row
			// with SubtypeCode 'CNHF' becomes 'CNH' with part 'F'. RG, CNH and DNI rows that still
			// have no part code then get 'C'.
			migrationBuilder.Sql(@"
				UPDATE ""HolderFiles"" 
				SET ""SubtypeCode"" = 'RG', ""DocumentPartCode"" = 'F'
				WHERE ""SubtypeCode"" = 'RGF';

				UPDATE ""HolderFiles"" 
				SET ""SubtypeCode"" = 'RG', ""DocumentPartCode"" = 'B'
				WHERE ""SubtypeCode"" = 'RGB';

				UPDATE ""HolderFiles"" 
				SET ""SubtypeCode"" = 'CNH', ""DocumentPartCode"" = 'F'
				WHERE ""SubtypeCode"" = 'CNHF';

				UPDATE ""HolderFiles"" 
				SET ""SubtypeCode"" = 'CNH', ""DocumentPartCode"" = 'B'
				WHERE ""SubtypeCode"" = 'CNHB';

				UPDATE ""HolderFiles"" 
				SET ""SubtypeCode"" = 'CNH', ""DocumentPartCode"" = 'QR'
				WHERE ""SubtypeCode"" = 'CNH_QR';

				UPDATE ""HolderFiles""
				SET ""SubtypeCode"" = 'CNH', ""DocumentPartCode"" = 'D'
				WHERE ""SubtypeCode"" = 'ECNH';

				UPDATE ""HolderFiles"" 
				SET ""DocumentPartCode"" = 'C'
				WHERE ""SubtypeCode"" IN ('RG', 'CNH', 'DNI') 
				AND ""DocumentPartCode"" IS NULL;

				UPDATE ""Orders"" 
				SET ""StatusCode"" = 'W_RES'
				WHERE ""StatusCode"" = 'W_CONFRE';
			");
		}

		protected override void Down(MigrationBuilder migrationBuilder)
		{
			// Must run before the drops below, because it filters on DocumentPartCode. Rows with
			// part 'C' keep their base subtype.
			migrationBuilder.Sql(@"
				UPDATE ""HolderFiles"" 
				SET ""SubtypeCode"" = 'RGF'
				WHERE ""SubtypeCode"" = 'RG' AND ""DocumentPartCode"" = 'F';

				UPDATE ""HolderFiles"" 
				SET ""SubtypeCode"" = 'RGB'
				WHERE ""SubtypeCode"" = 'RG' AND ""DocumentPartCode"" = 'B';

				UPDATE ""HolderFiles"" 
				SET ""SubtypeCode"" = 'CNHF'
				WHERE ""SubtypeCode"" = 'CNH' AND ""DocumentPartCode"" = 'F';

				UPDATE ""HolderFiles"" 
				SET ""SubtypeCode"" = 'CNHB'
				WHERE ""SubtypeCode"" = 'CNH' AND ""DocumentPartCode"" = 'B';

				UPDATE ""HolderFiles"" 
				SET ""SubtypeCode"" = 'CNH_QR'
				WHERE ""SubtypeCode"" = 'CNH' AND ""DocumentPartCode"" = 'QR';

				UPDATE ""HolderFiles"" 
				SET ""SubtypeCode"" = 'ECNH'
				WHERE ""SubtypeCode"" = 'CNH' AND ""DocumentPartCode"" = 'D';

				UPDATE ""Orders"" 
				SET ""StatusCode"" = 'W_CONFRE'
				WHERE ""StatusCode"" = 'W_RES';
			");

			// The foreign key is dropped first because it depends on the index and column removed
			// next.
			migrationBuilder.DropForeignKey(
				name: "FK_DocumentValidations_HolderFiles_DocumentQRCodeId",
				table: "DocumentValidations");

			migrationBuilder.DropIndex(
				name: "IX_DocumentValidations_DocumentQRCodeId",
				table: "DocumentValidations");

			migrationBuilder.DropColumn(
				name: "LastResourceUpdateDateUtc",
				table: "Orders");

			migrationBuilder.DropColumn(
				name: "DocumentPartCode",
				table: "HolderFiles");

			migrationBuilder.DropColumn(
				name: "DocumentQRCodeId",
				table: "DocumentValidations");
		}
	}
}

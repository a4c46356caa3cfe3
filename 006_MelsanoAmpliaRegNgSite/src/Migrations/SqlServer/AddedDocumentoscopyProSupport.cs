/*
 * Schema and data migration that Entity Framework Core runs against SQL Server. Up adds three
 * nullable columns and links the new DocumentValidations column to HolderFiles through an indexed
 * foreign key. It then rewrites existing rows so that combined subtype codes become a base subtype
 * plus a part code, and renames one order status code. Down restores the old codes first, while
 * DocumentPartCode still exists to be read, and only then drops the key, the index and the
 * columns.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer;


[DbContext(typeof(Melsano.AmpliaRegNg.Site.Entities.SqlServerDbContext))]
[Migration("20250924001328_AddedDocumentoscopyProSupport")]
public partial class AddedDocumentoscopyProSupport : Migration {

    protected override void Up(MigrationBuilder migrationBuilder) {
        // Nullable, so existing Orders rows need no value and stay null.
        migrationBuilder.AddColumn<DateTime>(
            name: "LastResourceUpdateDateUtc",
            table: "Orders",
            type: "datetime2",
            nullable: true);
        
        // Must exist before the SQL step below, which writes it; three characters fit every code
        // set there, the longest being 'QR'.
        migrationBuilder.AddColumn<string>(
            name: "DocumentPartCode",
            table: "HolderFiles",
            type: "nvarchar(3)",
            maxLength: 3,
            nullable: true);

        migrationBuilder.AddColumn<Guid>(
            name: "DocumentQRCodeId",
            table: "DocumentValidations",
            type: "uniqueidentifier",
            nullable: true);

        // The index on the foreign key column is created before the key itself, and Down drops
        // them in the reverse order.
        migrationBuilder.CreateIndex(
			name: "IX_DocumentValidations_DocumentQRCodeId",
			table: "DocumentValidations",
			column: "DocumentQRCodeId");

		migrationBuilder.AddForeignKey(
			name: "FK_DocumentValidations_HolderFiles_DocumentQRCodeId",
			table: "DocumentValidations",
			column: "DocumentQRCodeId",
			principalTable: "HolderFiles",
			principalColumn: "Id");

		// Each split turns one combined code into two columns, e.g. 'CNHB' becomes SubtypeCode
		// 'CNH' with DocumentPartCode 'B'. The 'C' update runs after every split, so it reaches
		// only rows whose part code is still null, such as plain 'RG', 'CNH' or 'DNI' rows.
		migrationBuilder.Sql("""

				UPDATE "HolderFiles" 
				SET "SubtypeCode" = 'RG', "DocumentPartCode" = 'F'
				WHERE "SubtypeCode" = 'RGF';

				UPDATE "HolderFiles" 
				SET "SubtypeCode" = 'RG', "DocumentPartCode" = 'B'
				WHERE "SubtypeCode" = 'RGB';

				UPDATE "HolderFiles" 
				SET "SubtypeCode" = 'CNH', "DocumentPartCode" = 'F'
				WHERE "SubtypeCode" = 'CNHF';

				UPDATE "HolderFiles" 
				SET "SubtypeCode" = 'CNH', "DocumentPartCode" = 'B'
				WHERE "SubtypeCode" = 'CNHB';

				UPDATE "HolderFiles" 
				SET "SubtypeCode" = 'CNH', "DocumentPartCode" = 'QR'
				WHERE "SubtypeCode" = 'CNH_QR';

				UPDATE "HolderFiles"
				SET "SubtypeCode" = 'CNH', "DocumentPartCode" = 'D'
				WHERE "SubtypeCode" = 'ECNH';

				UPDATE "HolderFiles" 
				SET "DocumentPartCode" = 'C'
				WHERE "SubtypeCode" IN ('RG', 'CNH', 'DNI') 
				AND "DocumentPartCode" IS NULL;

				UPDATE "Orders" 
				SET "StatusCode" = 'W_RES'
				WHERE "StatusCode" = 'W_CONFRE';
			""");
	}

	protected override void Down(MigrationBuilder migrationBuilder) {
		// Rows given part code 'C' in Up keep their subtype here; the column is dropped
		// afterwards, so that value is lost.
		migrationBuilder.Sql("""

				UPDATE "HolderFiles" 
				SET "SubtypeCode" = 'RGF'
				WHERE "SubtypeCode" = 'RG' AND "DocumentPartCode" = 'F';

				UPDATE "HolderFiles" 
				SET "SubtypeCode" = 'RGB'
				WHERE "SubtypeCode" = 'RG' AND "DocumentPartCode" = 'B';

				UPDATE "HolderFiles" 
				SET "SubtypeCode" = 'CNHF'
				WHERE "SubtypeCode" = 'CNH' AND "DocumentPartCode" = 'F';

				UPDATE "HolderFiles" 
				SET "SubtypeCode" = 'CNHB'
				WHERE "SubtypeCode" = 'CNH' AND "DocumentPartCode" = 'B';

				UPDATE "HolderFiles" 
				SET "SubtypeCode" = 'CNH_QR'
				WHERE "SubtypeCode" = 'CNH' AND "DocumentPartCode" = 'QR';

				UPDATE "HolderFiles" 
				SET "SubtypeCode" = 'ECNH'
				WHERE "SubtypeCode" = 'CNH' AND "DocumentPartCode" = 'D';

				UPDATE "Orders" 
				SET "StatusCode" = 'W_CONFRE'
				WHERE "StatusCode" = 'W_RES';
			""");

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

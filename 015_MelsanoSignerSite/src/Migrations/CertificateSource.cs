/*
 * Widens the HSM user id column and replaces the boolean generated-by-signer flag with a text
 * source code. Up adds and backfills the code before dropping the flag; Down reverses the schema
 * only.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.Signer.Site.Migrations
{
	public partial class CertificateSource : Migration
	{
		protected override void Up(MigrationBuilder migrationBuilder)
		{
			migrationBuilder.AlterColumn<string>(
				name: "HsmUserId",
				table: "Certificates",
				maxLength: 50,
				nullable: true,
				oldClrType: typeof(string),
				oldMaxLength: 20,
				oldNullable: true);

			// The "USER" default fills existing rows, so the non-nullable column can be added.
			migrationBuilder.AddColumn<string>(
				name: "SourceTypeCode",
				table: "Certificates",
				maxLength: 10,
				nullable: false,
				defaultValue: "USER");

			// This must run before the flag is dropped. Rows with a null HsmUserId keep "USER".
			migrationBuilder.Sql(@"
				UPDATE Certificates SET SourceTypeCode='LOCAL_CA' where HsmUserId IS NOT NULL AND GeneratedBySigner=1
				UPDATE Certificates SET SourceTypeCode='HSM_IMPORT' where HsmUserId IS NOT NULL AND GeneratedBySigner=0
			");

			migrationBuilder.DropColumn(
				name: "GeneratedBySigner",
				table: "Certificates");
		}

		protected override void Down(MigrationBuilder migrationBuilder)
		{
			migrationBuilder.DropColumn(
				name: "SourceTypeCode",
				table: "Certificates");

			migrationBuilder.AlterColumn<string>(
				name: "HsmUserId",
				table: "Certificates",
				maxLength: 20,
				nullable: true,
				oldClrType: typeof(string),
				oldMaxLength: 50,
				oldNullable: true);

			// Every row comes back as false.
			migrationBuilder.AddColumn<bool>(
				name: "GeneratedBySigner",
				table: "Certificates",
				nullable: false,
				defaultValue: false);
		}
	}
}

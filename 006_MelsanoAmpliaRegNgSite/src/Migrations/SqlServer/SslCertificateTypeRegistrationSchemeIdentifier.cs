/*
 * Replaces the free-form OrganizationIdentifierAutoFormat column of CertificateTypes with a
 * three-character RegistrationSchemeIdentifier. Each direction adds the new column, copies data
 * across in SQL, and only then drops the old column, so values survive the switch.
 */
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
	[DbContext(typeof(SqlServerDbContext))]
	[Migration("20250723151629_SslCertificateTypeRegistrationSchemeIdentifier")]
	public partial class SslCertificateTypeRegistrationSchemeIdentifier : Migration
	{
		protected override void Up(MigrationBuilder migrationBuilder)
		{
			migrationBuilder.AddColumn<string>(
				name: "RegistrationSchemeIdentifier",
				table: "CertificateTypes",
				type: "nvarchar(3)",
				maxLength: 3,
				nullable: true);

			// Keeps the first three characters of each non-empty format, so "ABCxyz" becomes
			// "ABC"; longer text is cut to fit nvarchar(3).
			migrationBuilder.Sql(@"
				UPDATE ""CertificateTypes""
				SET ""RegistrationSchemeIdentifier"" = SUBSTRING(""OrganizationIdentifierAutoFormat"", 1, 3)
				WHERE ""OrganizationIdentifierAutoFormat"" IS NOT NULL AND ""OrganizationIdentifierAutoFormat"" != ''
			");

			migrationBuilder.DropColumn(
				name: "OrganizationIdentifierAutoFormat",
				table: "CertificateTypes");
		}

		protected override void Down(MigrationBuilder migrationBuilder)
		{
			migrationBuilder.AddColumn<string>(
				name: "OrganizationIdentifierAutoFormat",
				table: "CertificateTypes",
				type: "nvarchar(100)",
				maxLength: 100,
				nullable: true);

			// Rebuilds a format by appending a fixed placeholder template to the identifier. Any
			// text that originally followed the first three characters is not brought back.
			migrationBuilder.Sql(@"
				UPDATE ""CertificateTypes""
				SET ""OrganizationIdentifierAutoFormat"" = ""RegistrationSchemeIdentifier"" + '{{EVCountryCode}}-{{SerialNumber}}'
				WHERE ""RegistrationSchemeIdentifier"" IS NOT NULL AND ""RegistrationSchemeIdentifier"" != ''
			");

			migrationBuilder.DropColumn(
				name: "RegistrationSchemeIdentifier",
				table: "CertificateTypes");
		}
	}
}

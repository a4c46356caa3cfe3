/*
 * An EF Core SQL Server migration that adds an optional certificate thumbprint column to the
 * RegistrationAgents table, and removes it again on rollback.
 */
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer {
	public partial class AddRegistrationAgentCertifIcateThumbprint : Migration {

		protected override void Up(MigrationBuilder migrationBuilder) {
			// The column is nullable, so existing agent rows stay valid without a value.
			migrationBuilder.AddColumn<string>(
				name: "CertificateThumbprint",
				table: "RegistrationAgents",
				type: "nvarchar(64)",
				maxLength: 64,
				nullable: true
			);
		}

		protected override void Down(MigrationBuilder migrationBuilder) {
			// Rolling back deletes any stored thumbprint values.
			migrationBuilder.DropColumn(
				name: "CertificateThumbprint",
				table: "RegistrationAgents"
			);
		}
	}
}

/*
 * Entity Framework Core migration for the PostgreSQL context that adds two columns to
 * RegistrationAgents on upgrade and drops them again on downgrade.
 */
#pragma warning disable 219 

using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres;

[DbContext(typeof(Melsano.AmpliaRegNg.Site.Entities.PostgresDbContext))]
[Migration("20251013193209_AddedRegistrationAgentEnrollmentApproval")]
public partial class AddedRegistrationAgentEnrollmentApproval : Migration {
	protected override void Up(MigrationBuilder migrationBuilder) {
		// Because the column is non-nullable, the default of false gives every existing row a
		// value when it is added.
		migrationBuilder.AddColumn<bool>(
			name: "EnrollmentApproved",
			table: "RegistrationAgents",
			type: "boolean",
			nullable: false,
			defaultValue: false);

		// Nullable uuid, so existing rows start with null.
		migrationBuilder.AddColumn<Guid>(
			name: "EnrollmentRequestBlobId",
			table: "RegistrationAgents",
			type: "uuid",
			nullable: true);
	}

	protected override void Down(MigrationBuilder migrationBuilder) {
		// Dropping the columns discards any values stored in them.
		migrationBuilder.DropColumn(
			name: "EnrollmentApproved",
			table: "RegistrationAgents");

		migrationBuilder.DropColumn(
			name: "EnrollmentRequestBlobId",
			table: "RegistrationAgents");
	}
}

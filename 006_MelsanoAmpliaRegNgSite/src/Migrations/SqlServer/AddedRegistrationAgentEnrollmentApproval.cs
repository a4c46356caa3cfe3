/*
 * Adds two columns to the RegistrationAgents table on SQL Server and drops them again on rollback,
 * with Down undoing exactly what Up adds.
 */
#region

using Microsoft.EntityFrameworkCore.Metadata;

#pragma warning disable CA1050

#endregion

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer;

using System;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Melsano.AmpliaRegNg.Site.Entities;

#nullable disable

/// <inheritdoc />
public partial class AddedRegistrationAgentEnrollmentApproval : Migration
{
	protected override void Up(MigrationBuilder migrationBuilder)
	{
		// The column is non-nullable, so existing rows need a value; the false default leaves
		// every existing agent unapproved.
		migrationBuilder.AddColumn<bool>(
			name: "EnrollmentApproved",
			table: "RegistrationAgents",
			type: "bit",
			nullable: false,
			defaultValue: false);

		// Nullable, so existing rows get null and need no default.
		migrationBuilder.AddColumn<Guid>(
			name: "EnrollmentRequestBlobId",
			table: "RegistrationAgents",
			type: "uniqueidentifier",
			nullable: true);
	}

	/// <summary>
	/// Dropping the columns discards any values stored in them.
	/// </summary>
	protected override void Down(MigrationBuilder migrationBuilder)
	{
		migrationBuilder.DropColumn(
			name: "EnrollmentApproved",
			table: "RegistrationAgents");

		migrationBuilder.DropColumn(
			name: "EnrollmentRequestBlobId",
			table: "RegistrationAgents");
	}
}

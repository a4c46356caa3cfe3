/*
 * Postgres migration that moves each event's remote IP address and port from EventData onto
 * Events, and adds a not-null IsDeleted flag to ApplicationKeys and an IsLocked flag to Agents,
 * both defaulting to false. Up adds the new columns, fills them with raw SQL, then drops the old
 * ones. Down copies the values back before dropping the Events columns, so in both directions the
 * copy must run between the add and the drop.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
	/// <inheritdoc />
	[DbContext(typeof(Melsano.AmpliaRegNg.Site.Entities.PostgresDbContext))]
	[Migration("20250714183924_Spa5_0")]
	public partial class Spa5_0 : Migration
	{
		/// <inheritdoc />
		protected override void Up(MigrationBuilder migrationBuilder)
		{
			migrationBuilder.AddColumn<string>(
				name: "RemoteIPAddress",
				table: "Events",
				type: "character varying(40)",
				maxLength: 40,
				nullable: true);

			migrationBuilder.AddColumn<int>(
				name: "RemotePort",
				table: "Events",
				type: "integer",
				nullable: true);

			migrationBuilder.AddColumn<bool>(
				name: "IsDeleted",
				table: "ApplicationKeys",
				type: "boolean",
				nullable: false,
				defaultValue: false);

			migrationBuilder.AddColumn<bool>(
				name: "IsLocked",
				table: "Agents",
				type: "boolean",
				nullable: false,
				defaultValue: false);

			// Marks a key deleted when its owning agent row is an application that is itself
			// deleted; Postgres reads '1' as boolean true.
			migrationBuilder.Sql(@"
				UPDATE ""ApplicationKeys""
				SET ""IsDeleted"" = '1'
				FROM ""Agents"" a
				WHERE ""ApplicationKeys"".""ApplicationId"" = a.""Id"" AND
					a.""IsDeleted"" = '1' AND a.""Discriminator"" = 'Application'
			");

			// Joins on EventId, so events without an EventData row keep a null address and port.
			migrationBuilder.Sql(@"
				UPDATE ""Events""
				SET ""RemoteIPAddress"" = ed.""RemoteIPAddress"",
					""RemotePort"" = ed.""RemotePort""
				FROM ""EventData"" ed
				WHERE ""Events"".""Id"" = ed.""EventId""
			");

			migrationBuilder.DropColumn(
				name: "RemoteIPAddress",
				table: "EventData");

			migrationBuilder.DropColumn(
				name: "RemotePort",
				table: "EventData");
		}

		/// <inheritdoc />
		protected override void Down(MigrationBuilder migrationBuilder)
		{
			// Down removes the new flags outright, so any soft-delete or lock state set after Up
			// is lost.
			migrationBuilder.DropColumn(
				name: "IsDeleted",
				table: "ApplicationKeys");

			migrationBuilder.DropColumn(
				name: "IsLocked",
				table: "Agents");

			migrationBuilder.AddColumn<string>(
				name: "RemoteIPAddress",
				table: "EventData",
				type: "character varying(40)",
				maxLength: 40,
				nullable: true);

			migrationBuilder.AddColumn<int>(
				name: "RemotePort",
				table: "EventData",
				type: "integer",
				nullable: true);

			migrationBuilder.Sql(@"
				UPDATE ""EventData""
				SET ""RemoteIPAddress"" = e.""RemoteIPAddress"",
					""RemotePort"" = e.""RemotePort""
				FROM ""Events"" e
				WHERE e.""Id"" = ""EventData"".""EventId""
			");

			migrationBuilder.DropColumn(
				name: "RemoteIPAddress",
				table: "Events");

			migrationBuilder.DropColumn(
				name: "RemotePort",
				table: "Events");
		}
	}
}

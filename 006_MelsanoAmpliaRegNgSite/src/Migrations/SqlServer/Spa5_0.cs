/*
 * Moves an event's remote IP address and port from EventData onto Events, adds an IsDeleted flag
 * to ApplicationKeys and an IsLocked flag to Agents, and marks keys of deleted applications as
 * deleted. Up adds each column before the SQL that fills it and drops the EventData columns only
 * after their values are copied. Down copies the values back the same way, then drops the columns
 * Up added.
 */
using System;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20250714183853_Spa5_0")]
    public partial class Spa5_0 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "RemoteIPAddress",
                table: "Events",
                type: "nvarchar(40)",
                maxLength: 40,
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "RemotePort",
                table: "Events",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "IsDeleted",
                table: "ApplicationKeys",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "IsLocked",
                table: "Agents",
                type: "bit",
                nullable: false,
                defaultValue: false);
            // This must run after IsDeleted is added. A key is flagged when its ApplicationId
            // matches an Agents row that is deleted and whose Discriminator is 'Application';
            // every other key keeps the default false.
            migrationBuilder.Sql(@"
				UPDATE ak
				SET ak.IsDeleted = 1
				FROM ApplicationKeys ak
				INNER JOIN Agents a ON ak.ApplicationId = a.Id
				WHERE a.IsDeleted = 1 AND a.Discriminator = 'Application'
			");

            // This copies each event's values from its matching EventData row. Events with no such
            // row keep null in both new columns.
            migrationBuilder.Sql(@"
				UPDATE ""Events""
				SET ""RemoteIPAddress"" = ed.""RemoteIPAddress"",
					""RemotePort"" = ed.""RemotePort""
				FROM ""EventData"" ed
				WHERE ""Events"".""Id"" = ed.""EventId""
			");

            // Dropping these columns before the copy above would lose their data.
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
            migrationBuilder.DropColumn(
                name: "IsDeleted",
                table: "ApplicationKeys");

            migrationBuilder.DropColumn(
                name: "IsLocked",
                table: "Agents");

            migrationBuilder.AddColumn<string>(
                name: "RemoteIPAddress",
                table: "EventData",
                type: "nvarchar(40)",
                maxLength: 40,
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "RemotePort",
                table: "EventData",
                type: "int",
                nullable: true);

            // This restores the values to EventData before the Events columns are dropped below,
            // so Down keeps the data that Up moved.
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

/*
 * Adds three nullable audit columns to the PostgreSQL schema, two on Subscriptions and one on
 * Devices; Down drops the same three, reversing Up.
 */
using System;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    /// <inheritdoc />
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20250804152737_AddDeviceAudit")]
    public partial class AddDeviceAudit : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing subscription rows receive null and no default value is needed.
            migrationBuilder.AddColumn<Guid>(
                name: "AuditOrganizationId",
                table: "Subscriptions",
                type: "uuid",
                nullable: true);

            // Declared as a nullable boolean, so existing rows hold null, a third state besides
            // true and false.
            migrationBuilder.AddColumn<bool>(
                name: "DeviceAuditEnabled",
                table: "Subscriptions",
                type: "boolean",
                nullable: true);

            // Stored as timestamp with time zone; existing device rows get null.
            migrationBuilder.AddColumn<DateTime>(
                name: "AuditDateUtc",
                table: "Devices",
                type: "timestamp with time zone",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these columns discards any audit values written since Up ran.
            migrationBuilder.DropColumn(
                name: "AuditOrganizationId",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "DeviceAuditEnabled",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "AuditDateUtc",
                table: "Devices");
        }
    }
}

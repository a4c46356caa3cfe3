/*
 * Schema migration for the Postgres context that adds a non-nullable boolean FraudPrevention
 * column to RegistrationAgents, with Down removing it again.
 */
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    /// <inheritdoc />
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20260326145615_AddRegistrationAgentFraudPrevention")]
    public partial class AddRegistrationAgentFraudPrevention : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The false default fills existing rows, which a NOT NULL column on a populated table
            // requires.
            migrationBuilder.AddColumn<bool>(
                name: "FraudPrevention",
                table: "RegistrationAgents",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards stored flags, so reapplying Up resets every agent to false.
            migrationBuilder.DropColumn(
                name: "FraudPrevention",
                table: "RegistrationAgents");
        }
    }
}

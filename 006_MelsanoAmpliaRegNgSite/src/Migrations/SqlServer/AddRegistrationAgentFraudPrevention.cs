/*
 * Adds a required boolean FraudPrevention column to the RegistrationAgents table in SQL Server,
 * and removes it again when the migration is rolled back.
 */
#nullable disable

using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20260326145545_AddRegistrationAgentFraudPrevention")]
    public partial class AddRegistrationAgentFraudPrevention : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing agent rows take the default false, so the flag starts off for every agent
            // already stored.
            migrationBuilder.AddColumn<bool>(
                name: "FraudPrevention",
                table: "RegistrationAgents",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any flag values set since Up ran.
            migrationBuilder.DropColumn(
                name: "FraudPrevention",
                table: "RegistrationAgents");
        }
    }
}

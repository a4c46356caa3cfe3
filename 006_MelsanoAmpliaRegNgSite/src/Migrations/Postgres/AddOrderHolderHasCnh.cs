/*
 * Adds four nullable columns, HolderHasCnh on Orders and three basic-validation columns on
 * EventData, and Down drops exactly those four so the schema returns to its prior shape. EF Core
 * runs Up when migrating forward and Down when reverting.
 */
#nullable disable

using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    /// <inheritdoc />
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20260306191623_AddOrderHolderHasCnh")]
    public partial class AddOrderHolderHasCnh : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing orders get NULL instead of needing a default, and unknown
            // stays distinct from false.
            migrationBuilder.AddColumn<bool>(
                name: "HolderHasCnh",
                table: "Orders",
                type: "boolean",
                nullable: true);

            // PostgreSQL real is single precision and maps to the float property.
            migrationBuilder.AddColumn<float>(
                name: "BasicValidationNameSimilarityCNH",
                table: "EventData",
                type: "real",
                nullable: true);

            migrationBuilder.AddColumn<float>(
                name: "BasicValidationNameSimilarityRFB",
                table: "EventData",
                type: "real",
                nullable: true);

            // Left NULL for existing rows.
            migrationBuilder.AddColumn<bool>(
                name: "BasicValidationSuccess",
                table: "EventData",
                type: "boolean",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any values written since Up, so rolling back is lossy.
            migrationBuilder.DropColumn(
                name: "HolderHasCnh",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "BasicValidationNameSimilarityCNH",
                table: "EventData");

            migrationBuilder.DropColumn(
                name: "BasicValidationNameSimilarityRFB",
                table: "EventData");

            // Removes the last of the four columns that Up added.
            migrationBuilder.DropColumn(
                name: "BasicValidationSuccess",
                table: "EventData");
        }
    }
}

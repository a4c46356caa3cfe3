/*
 * An Entity Framework Core migration for SQL Server that adds four nullable columns, a bit flag on
 * Orders and two real columns plus a bit column on EventData. Down drops the same four columns, so
 * applying Up and then Down returns the schema to its earlier shape.
 */
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1861 // Avoid constant arrays as arguments

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20260306191543_AddOrderHolderHasCnh")]
    public partial class AddOrderHolderHasCnh : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable with no default value, so rows already in Orders hold NULL after the
            // migration instead of needing a value.
            migrationBuilder.AddColumn<bool>(
                name: "HolderHasCnh",
                table: "Orders",
                type: "bit",
                nullable: true);

            // SQL Server's "real" is a 4-byte floating type, which matches the C# float used here.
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

            migrationBuilder.AddColumn<bool>(
                name: "BasicValidationSuccess",
                table: "EventData",
                type: "bit",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these columns discards any values stored in them since Up ran.
            migrationBuilder.DropColumn(
                name: "HolderHasCnh",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "BasicValidationNameSimilarityCNH",
                table: "EventData");

            migrationBuilder.DropColumn(
                name: "BasicValidationNameSimilarityRFB",
                table: "EventData");

            migrationBuilder.DropColumn(
                name: "BasicValidationSuccess",
                table: "EventData");
        }
    }
}

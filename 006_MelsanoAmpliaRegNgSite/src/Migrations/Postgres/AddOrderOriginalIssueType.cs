/*
 * Adds a nullable OriginalIssueTypeCode column, at most two characters, to the Orders table of the
 * Postgres context, and drops it again on rollback.
 */
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    /// <inheritdoc />
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20261006164759_AddOrderOriginalIssueType")]
    public partial class AddOrderOriginalIssueType : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable and has no default, existing Orders rows receive null
            // and the migration needs no backfill.
            migrationBuilder.AddColumn<string>(
                name: "OriginalIssueTypeCode",
                table: "Orders",
                type: "character varying(2)",
                maxLength: 2,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any codes stored since Up ran, so a rollback loses that
            // data.
            migrationBuilder.DropColumn(
                name: "OriginalIssueTypeCode",
                table: "Orders");
        }
    }
}

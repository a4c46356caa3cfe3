/*
 * Adds a required boolean DisableRefusal column to the flow_actions table and drops it again on
 * rollback.
 */
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.Signer.Site.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260908145517_FlowActionDisableRefusal")]
    public partial class FlowActionDisableRefusal : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The false default fills existing rows, which a non-nullable column needs when it is
            // added to a table that already holds data.
            migrationBuilder.AddColumn<bool>(
                name: "DisableRefusal",
                table: "flow_actions",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards its stored values, so rolling back and reapplying
            // resets every row to false.
            migrationBuilder.DropColumn(
                name: "DisableRefusal",
                table: "flow_actions");
        }
    }
}

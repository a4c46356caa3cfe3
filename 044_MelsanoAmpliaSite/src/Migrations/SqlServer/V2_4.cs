/*
 * Adds a nullable 32-character Secret column to Orders with a unique index, and Down removes both.
 */
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.Amplia.Site.Migrations.SqlServer
{
    public partial class V2_4 : Migration
    {
        protected override void Up( MigrationBuilder migrationBuilder )
        {
            migrationBuilder.AddColumn<string>(
                name: "Secret",
                table: "Orders",
                maxLength: 32,
                nullable: true );

            // Filtering out nulls lets existing orders share a null Secret, since a plain SQL
            // Server unique index allows only one null.
            migrationBuilder.CreateIndex(
                name: "IX_Orders_Secret",
                table: "Orders",
                column: "Secret",
                unique: true,
                filter: "[Secret] IS NOT NULL" );
        }

        protected override void Down( MigrationBuilder migrationBuilder )
        {
            // The index goes first, since SQL Server won't drop a column an index still uses.
            migrationBuilder.DropIndex(
                name: "IX_Orders_Secret",
                table: "Orders" );

            migrationBuilder.DropColumn(
                name: "Secret",
                table: "Orders" );
        }
    }
}

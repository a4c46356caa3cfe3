/*
 * Entity Framework Core migration for the SQL Server context that adds two nullable GUID columns
 * to the Orders table in Up and drops them again in Down.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Melsano.AmpliaRegNg.Site.Entities;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20251124151305_AddedSafSearchStorageIds")]
    public partial class AddedSafSearchStorageIds : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable with no default, so existing Orders rows stay valid and hold NULL here
            // until a value is written.
            migrationBuilder.AddColumn<Guid>(
                name: "SafSearchByOrderDataStorageId",
                table: "Orders",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "SafSearchByQueryStorageId",
                table: "Orders",
                type: "uniqueidentifier",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any identifiers already stored in them, so rolling
            // back loses that data.
            migrationBuilder.DropColumn(
                name: "SafSearchByOrderDataStorageId",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "SafSearchByQueryStorageId",
                table: "Orders");
        }
    }
}

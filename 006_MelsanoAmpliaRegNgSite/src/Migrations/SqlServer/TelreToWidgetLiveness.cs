/*
 * Reshapes the Orders table on SQL Server. Up removes the liveness error-code column and adds a
 * non-null session counter and a nullable session identifier, and Down reverses these steps.
 */
#nullable disable

using System;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20250708133154_TelreToWidgetLiveness")]
    public partial class TelreToWidgetLiveness : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Any error codes stored in this column are lost here, because Down only recreates the
            // column empty.
            migrationBuilder.DropColumn(
                name: "LivenessLastErrorCode",
                table: "Orders");

            // defaultValue 0 fills existing rows, which a non-null column needs when it is added
            // to a table that already has rows.
            migrationBuilder.AddColumn<int>(
                name: "LivenessSessionCount",
                table: "Orders",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Nullable, so existing rows get NULL rather than a placeholder Guid.
            migrationBuilder.AddColumn<Guid>(
                name: "LivenessSessionId",
                table: "Orders",
                type: "uniqueidentifier",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "LivenessSessionCount",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "LivenessSessionId",
                table: "Orders");

            // Recreated as nullable because the table's rows already exist when the column
            // returns, so each of them gets NULL.
            migrationBuilder.AddColumn<string>(
                name: "LivenessLastErrorCode",
                table: "Orders",
                type: "nvarchar(100)",
                maxLength: 100,
                nullable: true);
        }
    }
}

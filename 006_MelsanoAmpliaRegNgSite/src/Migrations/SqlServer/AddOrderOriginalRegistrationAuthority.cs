/*
 * Schema change that adds a nullable OriginalRegistrationAuthorityId column to Orders, indexes it
 * and ties it by foreign key to Subscriptions.Id, while Down removes the same three objects in
 * reverse order.
 */
using System;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20261016160620_AddOrderOriginalRegistrationAuthority")]
    public partial class AddOrderOriginalRegistrationAuthority : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing order rows need no value and hold NULL after the column is
            // added.
            migrationBuilder.AddColumn<Guid>(
                name: "OriginalRegistrationAuthorityId",
                table: "Orders",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_Orders_OriginalRegistrationAuthorityId",
                table: "Orders",
                column: "OriginalRegistrationAuthorityId");

            // Restrict makes the database refuse to delete a Subscriptions row that an order still
            // references, instead of cascading or clearing the column.
            migrationBuilder.AddForeignKey(
                name: "FK_Orders_Subscriptions_OriginalRegistrationAuthorityId",
                table: "Orders",
                column: "OriginalRegistrationAuthorityId",
                principalTable: "Subscriptions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraint goes first because the column cannot be dropped while a foreign key
            // still uses it.
            migrationBuilder.DropForeignKey(
                name: "FK_Orders_Subscriptions_OriginalRegistrationAuthorityId",
                table: "Orders");

            migrationBuilder.DropIndex(
                name: "IX_Orders_OriginalRegistrationAuthorityId",
                table: "Orders");

            // Dropping the column discards any stored ids, so this rollback loses data.
            migrationBuilder.DropColumn(
                name: "OriginalRegistrationAuthorityId",
                table: "Orders");
        }
    }
}

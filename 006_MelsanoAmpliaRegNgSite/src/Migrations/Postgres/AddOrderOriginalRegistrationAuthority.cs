/*
 * Adds to the PostgreSQL Orders table an optional uuid column that points at a Subscriptions row,
 * plus an index and a foreign key on it; Down removes all three in reverse order.
 */
using System;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    public partial class AddOrderOriginalRegistrationAuthority : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing Orders rows need no value when the column is added.
            migrationBuilder.AddColumn<Guid>(
                name: "OriginalRegistrationAuthorityId",
                table: "Orders",
                type: "uuid",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_Orders_OriginalRegistrationAuthorityId",
                table: "Orders",
                column: "OriginalRegistrationAuthorityId");

            // Restrict blocks deleting any Subscriptions row while an order still refers to it
            // through this column.
            migrationBuilder.AddForeignKey(
                name: "FK_Orders_Subscriptions_OriginalRegistrationAuthorityId",
                table: "Orders",
                column: "OriginalRegistrationAuthorityId",
                principalTable: "Subscriptions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict
            );
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key and index depend on the column, so they are removed before it.
            migrationBuilder.DropForeignKey(
                name: "FK_Orders_Subscriptions_OriginalRegistrationAuthorityId",
                table: "Orders"
            );

            migrationBuilder.DropIndex(
                name: "IX_Orders_OriginalRegistrationAuthorityId",
                table: "Orders"
            );

            // Dropping the column discards its stored values, so after rollback the link from each
            // order to its subscription is lost.
            migrationBuilder.DropColumn(
                name: "OriginalRegistrationAuthorityId",
                table: "Orders"
            );
        }
    }
}

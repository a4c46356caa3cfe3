/*
 * Adds two nullable uuid columns, SafSearchByOrderDataStorageId and SafSearchByQueryStorageId, to
 * the Orders table in PostgreSQL, and Down removes them again.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Melsano.AmpliaRegNg.Site.Entities;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    public partial class AddedSafSearchStorageIds : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both columns are nullable, so existing Orders rows receive NULL and no default value
            // is needed.
            migrationBuilder.AddColumn<Guid>(
                name: "SafSearchByOrderDataStorageId",
                table: "Orders",
                type: "uuid",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "SafSearchByQueryStorageId",
                table: "Orders",
                type: "uuid",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any identifiers stored in them, so rolling back loses
            // that data.
            migrationBuilder.DropColumn(
                name: "SafSearchByOrderDataStorageId",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "SafSearchByQueryStorageId",
                table: "Orders");
        }
    }
}

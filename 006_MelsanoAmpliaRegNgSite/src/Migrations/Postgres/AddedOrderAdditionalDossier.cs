/*
 * Adds two columns to the Postgres Orders table and removes them again on rollback. Up creates a
 * nullable uuid column and a non-null boolean; Down drops both.
 */
#nullable disable
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Melsano.AmpliaRegNg.Site.Entities;

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20250825180531_AddedOrderAdditionalDossier")]
    public partial class AddedOrderAdditionalDossier : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing order rows need no value and keep NULL until one
            // is set.
            migrationBuilder.AddColumn<Guid>(
                name: "AdditionalDossierStorageId",
                table: "Orders",
                type: "uuid",
                nullable: true);

            // Existing rows get false, which is needed because the column is NOT NULL.
            migrationBuilder.AddColumn<bool>(
                name: "HasChangesAfterDossierSignature",
                table: "Orders",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any values stored in them, so a rollback loses that
            // data.
            migrationBuilder.DropColumn(
                name: "AdditionalDossierStorageId",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "HasChangesAfterDossierSignature",
                table: "Orders");
        }
    }
}

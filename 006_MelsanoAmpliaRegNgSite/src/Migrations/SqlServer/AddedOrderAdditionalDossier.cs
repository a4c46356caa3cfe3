/*
 * Schema migration that adds two columns to the Orders table and drops them again on rollback.
 */
using System;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable IDE1006

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer;

/// <inheritdoc />
public partial class AddedOrderAdditionalDossier : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Nullable, so existing orders keep NULL and need no backfill.
        migrationBuilder.AddColumn<Guid>(
            name: "AdditionalDossierStorageId",
            table: "Orders",
            type: "uniqueidentifier",
            nullable: true);

        // The column is NOT NULL, so existing rows need the default; each one starts at false (0).
        migrationBuilder.AddColumn<bool>(
            name: "HasChangesAfterDossierSignature",
            table: "Orders",
            type: "bit",
            nullable: false,
            defaultValue: false);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Rolling back discards any values stored in these columns; they are not restored by
        // reapplying Up.
        migrationBuilder.DropColumn(
            name: "AdditionalDossierStorageId",
            table: "Orders");

        migrationBuilder.DropColumn(
            name: "HasChangesAfterDossierSignature",
            table: "Orders");
    }
}

/*
 * Adds upper-cased, trimmed name and email columns to agents and subscriptions, fills them from
 * existing rows, and moves the per-subscription agent uniqueness rule from Name to NormalizedName.
 * Up drops the old indexes, adds nullable columns, backfills them with raw SQL, then builds the
 * unique filtered indexes on the filled data. Down undoes these steps in reverse dependency order.
 */
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.Signer.Site.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20250102205946_Spa2_6")]
    public partial class Spa2_6 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
			// Remove old Index

			migrationBuilder.DropIndex(
                name: "IX_Agents_GrantAppId",
                table: "Agents");

            // This index keyed on the raw Name is replaced by one on NormalizedName further down.
            migrationBuilder.DropIndex(
                name: "IX_Agents_SubscriptionId_Name",
                table: "Agents");

            // Add columns

			migrationBuilder.AddColumn<string>(
                name: "NormalizedName",
                table: "Subscriptions",
                type: "nvarchar(300)",
                maxLength: 300,
                nullable: true
            );

			// The new columns are nullable so existing rows need no default; the backfill below
			// fills them, and rows whose source value is NULL stay NULL.
			migrationBuilder.AddColumn<string>(
                name: "NormalizedEmailAddress",
                table: "Agents",
                type: "nvarchar(200)",
                maxLength: 200,
                nullable: true
            );

			migrationBuilder.AddColumn<string>(
                name: "NormalizedName",
                table: "Agents",
                type: "nvarchar(200)",
                maxLength: 200,
                nullable: true
            );

			// Update the normalized fields in the existing data.

			migrationBuilder.Sql(
                $$"""
			    UPDATE "Agents"
			    SET
			        "NormalizedName" = LTRIM(RTRIM(UPPER("Name"))),
			        "NormalizedEmailAddress" = LTRIM(RTRIM(UPPER("EmailAddress")))
			"""
			);

			// Subscriptions get a normalized name here, but no index is built on it in this
			// migration.
			migrationBuilder.Sql(
                $$"""
			    UPDATE "Subscriptions"
			    SET "NormalizedName" = LTRIM(RTRIM(UPPER("Name")))
			"""
			);

			// Create the new indexes

			migrationBuilder.CreateIndex(
				name: "IX_Agents_GrantAppId",
                table: "Agents",
                column: "GrantAppId",
                unique: true,
                filter: "\"GrantAppId\" IS NOT NULL AND \"IsDeleted\" = '0'");

            // Built after the backfill, so it can fail on existing data: two live agents in one
            // subscription named "Bob" and " bob" both normalize to "BOB". Soft-deleted rows and
            // rows with a NULL key are left out by the filter.
            migrationBuilder.CreateIndex(
                name: "IX_Agents_SubscriptionId_NormalizedName",
                table: "Agents",
                columns: new[] { "SubscriptionId", "NormalizedName" },
                unique: true,
                filter: "\"SubscriptionId\" IS NOT NULL AND \"NormalizedName\" IS NOT NULL AND \"IsDeleted\" = '0'");

		}

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Both indexes go before any column is dropped, because SQL Server will not drop a
            // column that an index still references.
            migrationBuilder.DropIndex(
                name: "IX_Agents_GrantAppId",
                table: "Agents");

            migrationBuilder.DropIndex(
                name: "IX_Agents_SubscriptionId_NormalizedName",
                table: "Agents");

            // The normalized values are lost here, but running Up again recomputes them from Name
            // and EmailAddress.
            migrationBuilder.DropColumn(
                name: "NormalizedName",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "NormalizedEmailAddress",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "NormalizedName",
                table: "Agents");

            // This recreates the earlier GrantAppId index, using bracketed identifiers and a
            // numeric IsDeleted comparison in the filter.
            migrationBuilder.CreateIndex(
                name: "IX_Agents_GrantAppId",
                table: "Agents",
                column: "GrantAppId",
                unique: true,
                filter: "[GrantAppId] IS NOT NULL AND [IsDeleted] = 0");

            // This restores uniqueness on the raw Name, which is case- and whitespace-sensitive
            // again.
            migrationBuilder.CreateIndex(
                name: "IX_Agents_SubscriptionId_Name",
                table: "Agents",
                columns: new[] { "SubscriptionId", "Name" },
                unique: true,
                filter: "[SubscriptionId] IS NOT NULL AND [Name] IS NOT NULL AND [IsDeleted] = 0");
        }
    }
}

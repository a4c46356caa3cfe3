/*
 * Entity Framework Core migration for the Postgres context: Up adds a nullable boolean column to
 * Subscriptions, and Down drops it, undoing Up.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(Melsano.TelreTo.Site.Entities.PostgresDbContext))]
    [Migration("20261015224212_AddSubscriptionCanPerformExternalIdentityVerifications")]
    public partial class AddSubscriptionCanPerformExternalIdentityVerifications : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows get null without a default value; readers must handle
            // null as well as true and false.
            migrationBuilder.AddColumn<bool>(
                name: "CanPerformExternalIdentityVerifications",
                table: "Subscriptions",
                type: "boolean",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards any stored values; running Up again restores the column with every
            // row null.
            migrationBuilder.DropColumn(
                name: "CanPerformExternalIdentityVerifications",
                table: "Subscriptions");
        }
    }
}

/*
 * Entity Framework Core migration that adds a nullable two-character OriginalIssueTypeCode column
 * to Orders and drops it on rollback.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer;

[Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(Melsano.AmpliaRegNg.Site.Entities.SqlServerDbContext))]
[Microsoft.EntityFrameworkCore.Migrations.Migration("20261006164720_AddOrderOriginalIssueType")]
/// <inheritdoc />
public partial class AddOrderOriginalIssueType : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Nullable, so existing Orders rows need no default and simply hold null.
        migrationBuilder.AddColumn<string>(
            name: "OriginalIssueTypeCode",
            table: "Orders",
            type: "nvarchar(2)",
            maxLength: 2,
            nullable: true);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping discards any stored codes, so reapplying Up leaves every row null.
        migrationBuilder.DropColumn(
            name: "OriginalIssueTypeCode",
            table: "Orders");
    }
}

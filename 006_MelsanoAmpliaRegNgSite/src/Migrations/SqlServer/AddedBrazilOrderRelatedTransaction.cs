/*
 * EF Core migration, tied to the SQL Server context, that adds three nullable related-transaction
 * columns to Orders and indexes two TCN columns. Down undoes it, dropping both indexes before any
 * column.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Melsano.AmpliaRegNg.Site.Entities;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20250527202506_AddedBrazilOrderRelatedTransaction")]
    public partial class AddedBrazilOrderRelatedTransaction : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows get NULL and no default value is needed; SQL Server
            // rejects values longer than 4 characters.
            migrationBuilder.AddColumn<string>(
                name: "NorletraPSBioRelatedTransactionOperationCode",
                table: "Orders",
                type: "nvarchar(4)",
                maxLength: 4,
                nullable: true);

            // nvarchar(max) has no length limit, but SQL Server cannot use it as an index key
            // column.
            migrationBuilder.AddColumn<string>(
                name: "NorletraPSBioRelatedTransactionStatusJson",
                table: "Orders",
                type: "nvarchar(max)",
                nullable: true);

            // Keeping this at 50 characters lets it serve as the key of the index below.
            migrationBuilder.AddColumn<string>(
                name: "NorletraPSBioRelatedTransactionTcn",
                table: "Orders",
                type: "nvarchar(50)",
                maxLength: 50,
                nullable: true);

            // The index is not unique, so duplicate values and many NULL rows are allowed.
            migrationBuilder.CreateIndex(
                name: "IX_Orders_NorletraPSBioRelatedTransactionTcn",
                table: "Orders",
                column: "NorletraPSBioRelatedTransactionTcn");

            // NorletraPSBioTcn is not added here, so it must already exist on Orders when Up runs. Down
            // drops this index but keeps that column.
            migrationBuilder.CreateIndex(
                name: "IX_Orders_NorletraPSBioTcn",
                table: "Orders",
                column: "NorletraPSBioTcn");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Indexes must go first, because SQL Server refuses to drop a column that an index
            // still uses.
            migrationBuilder.DropIndex(
                name: "IX_Orders_NorletraPSBioRelatedTransactionTcn",
                table: "Orders");

            migrationBuilder.DropIndex(
                name: "IX_Orders_NorletraPSBioTcn",
                table: "Orders");

            // Dropping these columns deletes any data stored in them.
            migrationBuilder.DropColumn(
                name: "NorletraPSBioRelatedTransactionOperationCode",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "NorletraPSBioRelatedTransactionStatusJson",
                table: "Orders");

            // This column can only be dropped because its index was removed above.
            migrationBuilder.DropColumn(
                name: "NorletraPSBioRelatedTransactionTcn",
                table: "Orders");
        }
    }
}

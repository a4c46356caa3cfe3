/*
 * A schema migration for the AppDbContext database that lets FlowActions rows carry an approver
 * rule. It adds a nullable required-approver count to FlowActions, an optional ApproverRuleId link
 * from DocumentUsers to FlowActions, and a new ApproverRuleUsers table that ties agents to a
 * FlowActions row. Up adds the columns, then the table, then the indexes, and adds the
 * DocumentUsers foreign key last. Down undoes these steps, removing each constraint before the
 * index and column it depends on.
 */
using System;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.Signer.Site.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20250908190511_ApproverRule")]
    public partial class ApproverRule : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing FlowActions rows stay valid without a default value.
            migrationBuilder.AddColumn<int>(
                name: "NumberRequiredApprovers",
                table: "FlowActions",
                type: "int",
                nullable: true);

            // Nullable, so existing DocumentUsers rows keep no link; its foreign key is added at
            // the end of Up, after its index exists.
            migrationBuilder.AddColumn<Guid>(
                name: "ApproverRuleId",
                table: "DocumentUsers",
                type: "uniqueidentifier",
                nullable: true);

            // Each row ties one agent (UserId) to one FlowActions row (ApproverRuleId); no
            // database default is declared for Id, so inserts must supply the Guid.
            migrationBuilder.CreateTable(
                name: "ApproverRuleUsers",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    UserName = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: true),
                    UserId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    DateCreated = table.Column<DateTime>(type: "datetime2", nullable: true),
                    DateModified = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Reason = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    ApproverRuleId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ApproverRuleUsers", x => x.Id);
                    // Restrict blocks deleting an Agents row while any ApproverRuleUsers row still
                    // references it.
                    table.ForeignKey(
                        name: "FK_ApproverRuleUsers_Agents_UserId",
                        column: x => x.UserId,
                        principalTable: "Agents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Cascade removes a FlowActions row's ApproverRuleUsers rows when that row is
                    // deleted.
                    table.ForeignKey(
                        name: "FK_ApproverRuleUsers_FlowActions_ApproverRuleId",
                        column: x => x.ApproverRuleId,
                        principalTable: "FlowActions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Indexes each new foreign key column, so joins and delete-time reference checks need
            // not scan the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_DocumentUsers_ApproverRuleId",
                table: "DocumentUsers",
                column: "ApproverRuleId");

            migrationBuilder.CreateIndex(
                name: "IX_ApproverRuleUsers_ApproverRuleId",
                table: "ApproverRuleUsers",
                column: "ApproverRuleId");

            migrationBuilder.CreateIndex(
                name: "IX_ApproverRuleUsers_UserId",
                table: "ApproverRuleUsers",
                column: "UserId");

            // No onDelete is given, so the library default NoAction applies: deleting a
            // FlowActions row that DocumentUsers still references fails instead of cascading.
            migrationBuilder.AddForeignKey(
                name: "FK_DocumentUsers_FlowActions_ApproverRuleId",
                table: "DocumentUsers",
                column: "ApproverRuleId",
                principalTable: "FlowActions",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This constraint must go first, because SQL Server will not drop the index or column
            // it depends on while it exists.
            migrationBuilder.DropForeignKey(
                name: "FK_DocumentUsers_FlowActions_ApproverRuleId",
                table: "DocumentUsers");

            // Dropping the table also removes its own two foreign keys and indexes.
            migrationBuilder.DropTable(
                name: "ApproverRuleUsers");

            // The index goes before the column, because SQL Server refuses to drop a column
            // covered by an index.
            migrationBuilder.DropIndex(
                name: "IX_DocumentUsers_ApproverRuleId",
                table: "DocumentUsers");

            migrationBuilder.DropColumn(
                name: "NumberRequiredApprovers",
                table: "FlowActions");

            migrationBuilder.DropColumn(
                name: "ApproverRuleId",
                table: "DocumentUsers");
        }
    }
}

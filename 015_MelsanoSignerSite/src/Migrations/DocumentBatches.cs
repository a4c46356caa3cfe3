/*
 * Creates the DocumentBatches table in Up and removes it in Down, so applying and then reverting
 * the migration leaves the schema as before. One table holds both base batch rows and
 * DocumentGeneration rows, told apart by the Discriminator column. FolderId and SubscriptionId
 * belong only to DocumentGeneration, so they are nullable here and stay empty for base rows.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.Signer.Site.Migrations
{
    public partial class DocumentBatches : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The count columns are non-nullable ints, so every row must carry them; StatusCode is
            // capped at 8 characters and may be null.
            migrationBuilder.CreateTable(
                name: "DocumentBatches",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    AgentId = table.Column<Guid>(nullable: false),
                    CompletedCount = table.Column<int>(nullable: false),
                    InitializedCount = table.Column<int>(nullable: false),
                    TotalDocumentsCount = table.Column<int>(nullable: false),
                    StatusCode = table.Column<string>(maxLength: 8, nullable: true),
                    Discriminator = table.Column<string>(nullable: false),
                    FolderId = table.Column<Guid>(nullable: true),
                    SubscriptionId = table.Column<Guid>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DocumentBatches", x => x.Id);
                    // Deleting an agent deletes its batches along with it.
                    table.ForeignKey(
                        name: "FK_DocumentBatches_Agents_AgentId",
                        column: x => x.AgentId,
                        principalTable: "Agents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a folder keeps the batch but clears its FolderId.
                    table.ForeignKey(
                        name: "FK_DocumentBatches_Folders_FolderId",
                        column: x => x.FolderId,
                        principalTable: "Folders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // A subscription cannot be deleted while any batch still refers to it.
                    table.ForeignKey(
                        name: "FK_DocumentBatches_Subscriptions_SubscriptionId",
                        column: x => x.SubscriptionId,
                        principalTable: "Subscriptions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // There is one index per foreign key column, matching the indexes declared in the
            // target model.
            migrationBuilder.CreateIndex(
                name: "IX_DocumentBatches_AgentId",
                table: "DocumentBatches",
                column: "AgentId");

            migrationBuilder.CreateIndex(
                name: "IX_DocumentBatches_FolderId",
                table: "DocumentBatches",
                column: "FolderId");

            migrationBuilder.CreateIndex(
                name: "IX_DocumentBatches_SubscriptionId",
                table: "DocumentBatches",
                column: "SubscriptionId");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its keys and indexes, so Down needs no separate
            // DropIndex or DropForeignKey calls.
            migrationBuilder.DropTable(
                name: "DocumentBatches");
        }
    }
}

/*
 * Adds the DocumentFiles table, whose rows each belong to one document and to the agent that
 * created them, with indexes on it and a new Key index on the existing Documents table; Down
 * removes both.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.Signer.Site.Migrations
{
    public partial class DocumentFile : Migration
    {
        /// <summary>
        /// Creates the table, with its primary key and two cascading foreign keys, before the
        /// indexes that need it. Every column is NOT NULL, matching the non-nullable and required
        /// properties in BuildTargetModel.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "DocumentFiles",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Name = table.Column<string>(maxLength: 200, nullable: false),
                    Key = table.Column<string>(maxLength: 20, nullable: false),
                    IsSigned = table.Column<bool>(nullable: false),
                    TypeCode = table.Column<string>(maxLength: 3, nullable: false),
                    Filename = table.Column<string>(maxLength: 200, nullable: false),
                    FileStorageId = table.Column<string>(maxLength: 200, nullable: false),
                    FileSize = table.Column<long>(nullable: false),
                    MimeType = table.Column<string>(maxLength: 255, nullable: false),
                    ChecksumMd5 = table.Column<string>(maxLength: 32, nullable: false),
                    CreationDateUtc = table.Column<DateTime>(nullable: false),
                    DocumentId = table.Column<Guid>(nullable: false),
                    CreatedById = table.Column<Guid>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DocumentFiles", x => x.Id);
                    // Agents holds Users, Applications and plain Agents alike, so deleting any of
                    // them also deletes the files it created.
                    table.ForeignKey(
                        name: "FK_DocumentFiles_Agents_CreatedById",
                        column: x => x.CreatedById,
                        principalTable: "Agents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a document deletes all of its file rows.
                    table.ForeignKey(
                        name: "FK_DocumentFiles_Documents_DocumentId",
                        column: x => x.DocumentId,
                        principalTable: "Documents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The one change to an existing table is a non-unique index, so documents may still
            // share a Key.
            migrationBuilder.CreateIndex(
                name: "IX_Documents_Key",
                table: "Documents",
                column: "Key");

            migrationBuilder.CreateIndex(
                name: "IX_DocumentFiles_CreatedById",
                table: "DocumentFiles",
                column: "CreatedById");

            migrationBuilder.CreateIndex(
                name: "IX_DocumentFiles_DocumentId",
                table: "DocumentFiles",
                column: "DocumentId");

            migrationBuilder.CreateIndex(
                name: "IX_DocumentFiles_Key",
                table: "DocumentFiles",
                column: "Key");
        }

        /// <summary>
        /// Dropping DocumentFiles also drops its own indexes and foreign keys, so only the index
        /// added to Documents needs a separate DropIndex.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "DocumentFiles");

            migrationBuilder.DropIndex(
                name: "IX_Documents_Key",
                table: "Documents");
        }
    }
}

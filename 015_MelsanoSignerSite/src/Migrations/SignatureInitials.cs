/*
 * Adds initials support to the schema: a SignatureInitialsImages table for stored images, a
 * SignatureInitialsMarks table placing an image at a rectangle on a document, and nullable links
 * from Agents rows to an image and from FlowActions rows to a mark. Up creates the columns and
 * tables first, then indexes, then the cross-table foreign keys. Down undoes them in reverse
 * dependency order.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using System;

namespace Melsano.Signer.Site.Migrations
{
    public partial class SignatureInitials : Migration
    {
        /// <summary>
        /// Tables and columns are created before any foreign key that points at them, because a key
        /// needs its principal table to exist.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so FlowActions rows that already exist need no value; in the model only
            // Approver rows use this column.
            migrationBuilder.AddColumn<Guid>(
                name: "SignatureInitialsMarkId",
                table: "FlowActions",
                nullable: true);

            // Agents is shared by the Agent hierarchy through a discriminator; the model maps this
            // column only on User, and it stays null for Application rows.
            migrationBuilder.AddColumn<Guid>(
                name: "SignatureInitialsImageId",
                table: "Agents",
                nullable: true);

            // Columns carry no default or identity, so every insert must supply the Guid Id and
            // both required strings.
            migrationBuilder.CreateTable(
                name: "SignatureInitialsImages",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    ImageStorageId = table.Column<string>(maxLength: 200, nullable: false),
                    MimeType = table.Column<string>(maxLength: 255, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SignatureInitialsImages", x => x.Id);
                });

            // Height, TopLeftX, TopLeftY and Width together give the rectangle where the initials
            // image is placed on the document.
            migrationBuilder.CreateTable(
                name: "SignatureInitialsMarks",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    IsStampedOnCMS = table.Column<bool>(nullable: false),
                    Height = table.Column<double>(nullable: false),
                    TopLeftX = table.Column<double>(nullable: false),
                    TopLeftY = table.Column<double>(nullable: false),
                    Width = table.Column<double>(nullable: false),
                    DocumentId = table.Column<Guid>(nullable: false),
                    SignatureInitialsImageId = table.Column<Guid>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SignatureInitialsMarks", x => x.Id);
                    // With Restrict, deleting a Document fails while any mark still references it,
                    // so marks must be removed first.
                    table.ForeignKey(
                        name: "FK_SignatureInitialsMarks_Documents_DocumentId",
                        column: x => x.DocumentId,
                        principalTable: "Documents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Restrict also blocks deleting an image that any mark still uses.
                    table.ForeignKey(
                        name: "FK_SignatureInitialsMarks_SignatureInitialsImages_SignatureInitialsImageId",
                        column: x => x.SignatureInitialsImageId,
                        principalTable: "SignatureInitialsImages",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateIndex(
                name: "IX_FlowActions_SignatureInitialsMarkId",
                table: "FlowActions",
                column: "SignatureInitialsMarkId");

            migrationBuilder.CreateIndex(
                name: "IX_Agents_SignatureInitialsImageId",
                table: "Agents",
                column: "SignatureInitialsImageId");

            migrationBuilder.CreateIndex(
                name: "IX_SignatureInitialsMarks_DocumentId",
                table: "SignatureInitialsMarks",
                column: "DocumentId");

            migrationBuilder.CreateIndex(
                name: "IX_SignatureInitialsMarks_SignatureInitialsImageId",
                table: "SignatureInitialsMarks",
                column: "SignatureInitialsImageId");

            // Added only now, after SignatureInitialsImages exists; deleting an image still linked
            // from an Agents row fails.
            migrationBuilder.AddForeignKey(
                name: "FK_Agents_SignatureInitialsImages_SignatureInitialsImageId",
                table: "Agents",
                column: "SignatureInitialsImageId",
                principalTable: "SignatureInitialsImages",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Links Approver rows to their mark; a mark in use cannot be deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_FlowActions_SignatureInitialsMarks_SignatureInitialsMarkId",
                table: "FlowActions",
                column: "SignatureInitialsMarkId",
                principalTable: "SignatureInitialsMarks",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Both keys into the new tables go first, or dropping those tables would fail on the
            // references.
            migrationBuilder.DropForeignKey(
                name: "FK_Agents_SignatureInitialsImages_SignatureInitialsImageId",
                table: "Agents");

            migrationBuilder.DropForeignKey(
                name: "FK_FlowActions_SignatureInitialsMarks_SignatureInitialsMarkId",
                table: "FlowActions");

            // Marks reference images, so their table is dropped before the images table.
            migrationBuilder.DropTable(
                name: "SignatureInitialsMarks");

            migrationBuilder.DropTable(
                name: "SignatureInitialsImages");

            // Each index is dropped before its column, because the column cannot be removed while
            // an index still covers it.
            migrationBuilder.DropIndex(
                name: "IX_FlowActions_SignatureInitialsMarkId",
                table: "FlowActions");

            migrationBuilder.DropIndex(
                name: "IX_Agents_SignatureInitialsImageId",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "SignatureInitialsMarkId",
                table: "FlowActions");

            migrationBuilder.DropColumn(
                name: "SignatureInitialsImageId",
                table: "Agents");
        }
    }
}

/*
 * Up adds a nullable RuleName column to FlowActions and creates two tables, each tied one-to-one
 * to a parent row: XadesOptions to FlowActions and XmlNamespaces to Documents. Each link is a
 * cascading foreign key plus a unique index on that key. Down undoes these changes. The partial
 * BuildTargetModel in XadesOptions.Designer.cs describes the model as it stands after Up.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

// ReSharper disable once CheckNamespace
namespace Melsano.Signer.Site.Migrations
{
    public partial class XadesOptions : Migration
    {
        /// <summary>
        /// Each table is created before its index. Both parent tables must already exist for the
        /// foreign keys to be created.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Add the new RuleName column to FlowActions table
            migrationBuilder.AddColumn<string>(
                name: "RuleName",
                table: "FlowActions",
                nullable: true);

            // Create XadesOptions table
            migrationBuilder.CreateTable(
                name: "XadesOptions",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    SignatureTypeCode = table.Column<string>(maxLength: 4, nullable: true),
                    ElementToSignIdentifierTypeCode = table.Column<string>(maxLength: 5, nullable: true),
                    ElementToSignIdentifier = table.Column<string>(nullable: true),
                    InsertionOptionCode = table.Column<string>(maxLength: 8, nullable: true),
                    DisableXPathTransformation = table.Column<bool>(nullable: false),
                    FlowActionId = table.Column<Guid>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_XadesOptions", x => x.Id);
                    // FlowActions stores Approver, SignRule and Signer rows together, told apart
                    // by a discriminator column, so options can belong to any of them. Deleting
                    // the flow action also deletes its options.
                    table.ForeignKey(
                        name: "FK_XadesOptions_FlowActions_FlowActionId",
                        column: x => x.FlowActionId,
                        principalTable: "FlowActions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Create XmlNamespaces table
            migrationBuilder.CreateTable(
                name: "XmlNamespaces",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    DocumentId = table.Column<Guid>(nullable: false),
                    StorageId = table.Column<string>(nullable: false, maxLength: 200)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_XmlNamespaces", x => x.Id);
                    // Deleting a document also removes its XmlNamespaces row.
                    table.ForeignKey(
                        name: "FK_XmlNamespaces_Documents_DocumentId",
                        column: x => x.DocumentId,
                        principalTable: "Documents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Create indexes
            migrationBuilder.CreateIndex(
                name: "IX_XadesOptions_FlowActionId",
                table: "XadesOptions",
                column: "FlowActionId",
                unique: true);

            // The unique index allows at most one row per document, matching the WithOne mapping
            // in the model.
            migrationBuilder.CreateIndex(
                name: "IX_XmlNamespaces_DocumentId",
                table: "XmlNamespaces",
                column: "DocumentId",
                unique: true);
        }

        /// <summary>
        /// Dropping a table also removes its indexes and foreign keys, so no separate DropIndex or
        /// DropForeignKey calls are needed.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drop tables
            migrationBuilder.DropTable(
                name: "XadesOptions");

            // Neither new table references the other, so their drop order does not matter.
            migrationBuilder.DropTable(
                name: "XmlNamespaces");

            // Drop the RuleName column from FlowActions table
            migrationBuilder.DropColumn(
                name: "RuleName",
                table: "FlowActions");
        }
    }
}

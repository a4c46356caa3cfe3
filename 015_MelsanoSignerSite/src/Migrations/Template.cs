/*
 * Rolls back the template schema: it drops the foreign key from Documents to Templates, the three
 * template tables, the Documents index, and the two added columns, ordering the steps so that each
 * dependent object goes before the object it references.
 */
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace Melsano.Signer.Site.Migrations
{
    public partial class Template : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This has to come before Templates is dropped, because the constraint references that
            // table.
            migrationBuilder.DropForeignKey(
                name: "FK_Documents_Templates_TemplateId",
                table: "Documents");

            migrationBuilder.DropTable(
                name: "TemplateFieldValues");

            migrationBuilder.DropTable(
                name: "TemplateFields");

            migrationBuilder.DropTable(
                name: "Templates");

            // The index is built on Documents.TemplateId, so it has to be removed before that
            // column is dropped.
            migrationBuilder.DropIndex(
                name: "IX_Documents_TemplateId",
                table: "Documents");

            migrationBuilder.DropColumn(
                name: "TemplateStartingAction",
                table: "FlowActions");

            migrationBuilder.DropColumn(
                name: "TemplateId",
                table: "Documents");
        }
    }
}

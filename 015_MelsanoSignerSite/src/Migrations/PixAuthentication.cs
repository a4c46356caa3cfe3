/*
 * An Entity Framework Core migration that adds two nullable flags, RequireDatavalid and
 * RequirePix, to DocumentBatches. It also creates ElectronicSignaturePixAuthentications, a table
 * that records Pix authentication rows for each agent, each row optionally tied to a document
 * batch and a flow action.
 */
#nullable disable

namespace Melsano.Signer.Site.Migrations;

using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Entities;

[DbContext(typeof(AppDbContext))]
[Migration("20210623154747_PixAuthentication")]
public partial class PixAuthentication : Migration
{
    /// <summary>
    /// The steps run in order: the new columns first, then the table, whose foreign keys need
    /// DocumentBatches, FlowActions and Agents to exist, then the indexes on the new table.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) {
        // The column is nullable, so existing DocumentBatches rows get null and no default value
        // is needed.
        migrationBuilder.AddColumn<bool>(
            name: "RequireDatavalid",
            table: "DocumentBatches",
            nullable: true);

        migrationBuilder.AddColumn<bool>(
            name: "RequirePix",
            table: "DocumentBatches",
            nullable: true);

        // The three dates and ErrCode are required, as are ClientId (up to 4 characters) and PixId
        // (up to 40). Every other text column may be null and has its own maximum length.
        migrationBuilder.CreateTable(
            name: "ElectronicSignaturePixAuthentications",
            columns: table => new
            {
                Id                         = table.Column<Guid>(nullable: false),
                UserId                     = table.Column<Guid>(nullable: false),
                ElectronicSignatureBatchId = table.Column<Guid>(nullable: true),
                FlowActionId               = table.Column<Guid>(nullable: true),
                DatePix                    = table.Column<DateTime>(nullable: false),
                DateExpiration             = table.Column<DateTime>(nullable: false),
                DateRequest                = table.Column<DateTime>(nullable: false),
                ErrCode                    = table.Column<int>(nullable: false),
                ErrMessage                 = table.Column<string>(maxLength: 500, nullable: true),
                ClientId                   = table.Column<string>(maxLength: 4, nullable: false),
                PixId                      = table.Column<string>(maxLength: 40, nullable: false),
                PixUrl                     = table.Column<string>(maxLength: 40, nullable: true),
                PixCode                    = table.Column<string>(maxLength: 100, nullable: true),
                PixStatus                  = table.Column<string>(maxLength: 140, nullable: true),
                DateInsert                 = table.Column<DateTime>(nullable: true)
            },
            constraints: table => {
                table.PrimaryKey("PK_ElectronicSignaturePixAuthentications", x => x.Id);

                // Restrict means a batch cannot be deleted while rows still reference it. Rows
                // whose batch id is null have no batch.
                table.ForeignKey(
                    name: "FK_ElectronicSignaturePixAuthentications_DocumentBatches_ElectronicSignatureBatchId",
                    column: x => x.ElectronicSignatureBatchId,
                    principalTable: "DocumentBatches",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);

                // Restrict here too: a flow action with authentication rows cannot be deleted
                // until those rows are removed.
                table.ForeignKey(
                    name: "FK_ElectronicSignaturePixAuthentications_FlowActions_FlowActionId",
                    column: x => x.FlowActionId,
                    principalTable: "FlowActions",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);

                // Cascade means deleting an agent also deletes all of its authentication rows.
                table.ForeignKey(
                    name: "FK_ElectronicSignaturePixAuthentications_Agents_UserId",
                    column: x => x.UserId,
                    principalTable: "Agents",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Indexes the nullable foreign key to speed up lookups by batch.
        migrationBuilder.CreateIndex(
            name: "IX_ElectronicSignaturePixAuthentications_ElectronicSignatureBatchId",
            table: "ElectronicSignaturePixAuthentications",
            column: "ElectronicSignatureBatchId");

        migrationBuilder.CreateIndex(
            name: "IX_ElectronicSignaturePixAuthentications_FlowActionId",
            table: "ElectronicSignaturePixAuthentications",
            column: "FlowActionId");

        // Allows at most one row per agent and flow action. Rows with a null FlowActionId are left
        // out of the index by the filter. For example, two rows (U, F) are rejected, while two
        // rows (U, null) are allowed.
        migrationBuilder.CreateIndex(
            name: "IX_ElectronicSignaturePixAuthentications_UserId_FlowActionId",
            table: "ElectronicSignaturePixAuthentications",
            columns: new[] { "UserId", "FlowActionId" },
            unique: true,
            filter: "[FlowActionId] IS NOT NULL");
    }
}

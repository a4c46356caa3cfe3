/*
 * Adds terms-of-use tracking to the schema. Up creates the TermsOfUseVersions table, a
 * SignedTermsOfUse table linking agents to versions, and a nullable pointer on Agents to each
 * agent's latest accepted version. Down removes these in reverse dependency order, so that no drop
 * hits a table or column that something still references.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.Signer.Site.Migrations
{
    public partial class TermsOfUse : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing Agents rows, which have accepted no version, stay valid
            // without a default value.
            migrationBuilder.AddColumn<int>(
                name: "MostRecentAcceptedTermsOfUseVersionId",
                table: "Agents",
                nullable: true);

            migrationBuilder.CreateTable(
                name: "TermsOfUseVersions",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn),
                    StorageId = table.Column<string>(nullable: true),
                    CreationDateUtc = table.Column<System.DateTime>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TermsOfUseVersions", x => x.Id);
                });

            // Created after TermsOfUseVersions because its foreign key needs that table's primary
            // key to exist; both of its foreign keys cascade on delete.
            migrationBuilder.CreateTable(
                name: "SignedTermsOfUse",
                columns: table => new
                {
                    Id = table.Column<System.Guid>(nullable: false),
                    StorageId = table.Column<string>(nullable: false),
                    UserId = table.Column<System.Guid>(nullable: false),
                    TermsOfUseVersionId = table.Column<int>(nullable: false),
                    CreationDateUtc = table.Column<System.DateTime>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SignedTermsOfUse", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SignedTermsOfUse_TermsOfUseVersions_TermsOfUseVersionId",
                        column: x => x.TermsOfUseVersionId,
                        principalTable: "TermsOfUseVersions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_SignedTermsOfUse_Agents_UserId",
                        column: x => x.UserId,
                        principalTable: "Agents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateIndex(
                name: "IX_Agents_MostRecentAcceptedTermsOfUseVersionId",
                table: "Agents",
                column: "MostRecentAcceptedTermsOfUseVersionId");

            migrationBuilder.CreateIndex(
                name: "IX_SignedTermsOfUse_TermsOfUseVersionId",
                table: "SignedTermsOfUse",
                column: "TermsOfUseVersionId");

            migrationBuilder.CreateIndex(
                name: "IX_SignedTermsOfUse_UserId",
                table: "SignedTermsOfUse",
                column: "UserId");

            // Added last because it needs both the new Agents column and the TermsOfUseVersions
            // table. Restrict means a version cannot be deleted while an agent still points at it,
            // unlike the cascading keys on SignedTermsOfUse.
            migrationBuilder.AddForeignKey(
                name: "FK_Agents_TermsOfUseVersions_MostRecentAcceptedTermsOfUseVersionId",
                table: "Agents",
                column: "MostRecentAcceptedTermsOfUseVersionId",
                principalTable: "TermsOfUseVersions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <summary>
        /// Reverses Up. The Agents foreign key is dropped first, since TermsOfUseVersions cannot be
        /// dropped while Agents references it, and SignedTermsOfUse goes before TermsOfUseVersions
        /// for the same reason. The index is dropped before its column because SQL Server will not
        /// drop a column that an index still uses.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_Agents_TermsOfUseVersions_MostRecentAcceptedTermsOfUseVersionId",
                table: "Agents");

            migrationBuilder.DropTable(
                name: "SignedTermsOfUse");

            migrationBuilder.DropTable(
                name: "TermsOfUseVersions");

            migrationBuilder.DropIndex(
                name: "IX_Agents_MostRecentAcceptedTermsOfUseVersionId",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "MostRecentAcceptedTermsOfUseVersionId",
                table: "Agents");
        }
    }
}

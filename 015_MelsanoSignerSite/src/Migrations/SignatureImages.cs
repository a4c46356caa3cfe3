/*
 * Entity Framework Core migration that empties the Certificates table, widens its Thumbprint
 * column from 40 to 44 characters, and adds a SignatureImages table owned by Agents rows. It also
 * gives each certificate an optional link to one signature image. Down undoes these steps in
 * reverse order, but it cannot bring back the deleted certificate rows.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using System;

namespace Melsano.Signer.Site.Migrations
{
    public partial class SignatureImages : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            #region Reset certificates table

            // Every existing certificate row is removed before the column change, and rolling back
            // with Down does not restore them.
            migrationBuilder.Sql("TRUNCATE TABLE Certificates");

            migrationBuilder.AlterColumn<string>(
                name: "Thumbprint",
                table: "Certificates",
                maxLength: 44,
                nullable: false,
                oldClrType: typeof(string),
                oldMaxLength: 40);

            #endregion Reset certificates table

            // The column is nullable, so a certificate may exist without a signature image.
            migrationBuilder.AddColumn<Guid>(
                name: "SignatureImageId",
                table: "Certificates",
                nullable: true);

            // SignatureImages
            migrationBuilder.CreateTable(
                name: "SignatureImages",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Name = table.Column<string>(maxLength: 200, nullable: true),
                    ImageStorageId = table.Column<string>(maxLength: 200, nullable: false),
                    MimeType = table.Column<string>(maxLength: 255, nullable: false),
                    UserId = table.Column<Guid>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SignatureImages", x => x.Id);
                    // With Cascade, deleting an Agents row also deletes all of that agent's
                    // signature images.
                    table.ForeignKey(
                        name: "FK_SignatureImages_Agents_UserId",
                        column: x => x.UserId,
                        principalTable: "Agents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateIndex(
                name: "IX_Certificates_SignatureImageId",
                table: "Certificates",
                column: "SignatureImageId");

            migrationBuilder.CreateIndex(
                name: "IX_SignatureImages_UserId",
                table: "SignatureImages",
                column: "UserId");

            // This runs after CreateTable because the principal table must already exist. With
            // Restrict, an image cannot be deleted while any certificate still references it.
            migrationBuilder.AddForeignKey(
                name: "FK_Certificates_SignatureImages_SignatureImageId",
                table: "Certificates",
                column: "SignatureImageId",
                principalTable: "SignatureImages",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key is dropped first because the table it points to is dropped next.
            migrationBuilder.DropForeignKey(
                name: "FK_Certificates_SignatureImages_SignatureImageId",
                table: "Certificates");

            migrationBuilder.DropTable(name: "SignatureImages");

            migrationBuilder.DropIndex(
                name: "IX_Certificates_SignatureImageId",
                table: "Certificates");

            migrationBuilder.DropColumn(name: "SignatureImageId", table: "Certificates");

            // Thumbprint values longer than 40 characters will not fit the narrowed column.
            migrationBuilder.AlterColumn<string>(
                name: "Thumbprint",
                table: "Certificates",
                maxLength: 40,
                nullable: false,
                oldClrType: typeof(string),
                oldMaxLength: 44);
        }
    }
}

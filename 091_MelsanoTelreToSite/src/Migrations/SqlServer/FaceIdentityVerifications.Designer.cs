using System;
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.SqlServer
{
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20251001205352_FaceIdentityVerifications")]
    public partial class FaceIdentityVerifications : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<float>(
                name: "DatavalidGoodMatchMinLevel",
                table: "Subscriptions",
                type: "real",
                nullable: true);

            migrationBuilder.AddColumn<float>(
                name: "DatavalidUncertainMatchMinLevel",
                table: "Subscriptions",
                type: "real",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "DefaultVerifyFaceIdentityExternally",
                table: "Subscriptions",
                type: "bit",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "FaceIdentityVerificationProviderCode",
                table: "Subscriptions",
                type: "nvarchar(5)",
                maxLength: 5,
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "FortFaceGoodMatchMinRank",
                table: "Subscriptions",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "FortFaceUncertainMatchMinRank",
                table: "Subscriptions",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "IdentityRank",
                table: "FortFaceSessions",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "PreparedFaceIdentityVerificationImageId",
                table: "FortFaceSessions",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "FaceIdentityVerificationProviderCode",
                table: "BioSessions",
                type: "nvarchar(5)",
                maxLength: 5,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "FaceIdentityVerificationResultCode",
                table: "BioSessions",
                type: "nchar(8)",
                fixedLength: true,
                maxLength: 8,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "EncryptedContentDigest",
                table: "BioSessionDataBlobs",
                type: "nvarchar(64)",
                maxLength: 64,
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "EncryptedContentLength",
                table: "BioSessionDataBlobs",
                type: "int",
                nullable: true);

            migrationBuilder.CreateTable(
                name: "DatavalidSessions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    BioSessionId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ReferenceId = table.Column<string>(type: "nvarchar(11)", maxLength: 11, nullable: false),
                    GenerateFromFace = table.Column<bool>(type: "bit", nullable: false),
                    HideFace = table.Column<bool>(type: "bit", nullable: false),
                    UsePortraitLandscapeCrop = table.Column<bool>(type: "bit", nullable: true),
                    ImageCropMarginPercent = table.Column<float>(type: "real", nullable: true),
                    TransactionId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    PreparedImageId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    ExternalId = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    IdentityRank = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DatavalidSessions", x => x.Id);
                    table.ForeignKey(
                        name: "FK_DatavalidSessions_BioSessionDataBlobs_PreparedImageId",
                        column: x => x.PreparedImageId,
                        principalTable: "BioSessionDataBlobs",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_DatavalidSessions_BioSessions_BioSessionId",
                        column: x => x.BioSessionId,
                        principalTable: "BioSessions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_DatavalidSessions_Transactions_TransactionId",
                        column: x => x.TransactionId,
                        principalTable: "Transactions",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateIndex(
                name: "IX_FortFaceSessions_PreparedFaceIdentityVerificationImageId",
                table: "FortFaceSessions",
                column: "PreparedFaceIdentityVerificationImageId",
                unique: true,
                filter: "[PreparedFaceIdentityVerificationImageId] IS NOT NULL");

            migrationBuilder.CreateIndex(
                name: "IX_DatavalidSessions_BioSessionId",
                table: "DatavalidSessions",
                column: "BioSessionId");

            migrationBuilder.CreateIndex(
                name: "IX_DatavalidSessions_PreparedImageId",
                table: "DatavalidSessions",
                column: "PreparedImageId",
                unique: true,
                filter: "[PreparedImageId] IS NOT NULL");

            migrationBuilder.CreateIndex(
                name: "IX_DatavalidSessions_TransactionId",
                table: "DatavalidSessions",
                column: "TransactionId");

            migrationBuilder.AddForeignKey(
                name: "FK_FortFaceSessions_BioSessionDataBlobs_PreparedFaceIdentityVerificationImageId",
                table: "FortFaceSessions",
                column: "PreparedFaceIdentityVerificationImageId",
                principalTable: "BioSessionDataBlobs",
                principalColumn: "Id");
        }
    }
}

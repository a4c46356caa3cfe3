/*
 * Rolls back the face identity verification schema when Entity Framework Core reverts this
 * migration. It first removes the foreign key from FortFaceSessions to BioSessionDataBlobs and
 * drops the DatavalidSessions table. It then drops the index and the added columns on
 * Subscriptions, FortFaceSessions, BioSessions and BioSessionDataBlobs.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.SqlServer
{
    public partial class FaceIdentityVerifications : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key has to go first, because SQL Server refuses to drop the
            // PreparedFaceIdentityVerificationImageId column while a constraint still references
            // it.
            migrationBuilder.DropForeignKey(
                name: "FK_FortFaceSessions_BioSessionDataBlobs_PreparedFaceIdentityVerificationImageId",
                table: "FortFaceSessions");

            migrationBuilder.DropTable(
                name: "DatavalidSessions");

            // This index covers that same column, and SQL Server will not drop an indexed column,
            // so the index is removed before the column further down.
            migrationBuilder.DropIndex(
                name: "IX_FortFaceSessions_PreparedFaceIdentityVerificationImageId",
                table: "FortFaceSessions");

            // Each DropColumn discards the column's stored values, so rolling back loses that data
            // for every row.
            migrationBuilder.DropColumn(
                name: "DatavalidGoodMatchMinLevel",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "DatavalidUncertainMatchMinLevel",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "DefaultVerifyFaceIdentityExternally",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "FaceIdentityVerificationProviderCode",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "FortFaceGoodMatchMinRank",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "FortFaceUncertainMatchMinRank",
                table: "Subscriptions");

            migrationBuilder.DropColumn(
                name: "IdentityRank",
                table: "FortFaceSessions");

            migrationBuilder.DropColumn(
                name: "PreparedFaceIdentityVerificationImageId",
                table: "FortFaceSessions");

            migrationBuilder.DropColumn(
                name: "FaceIdentityVerificationProviderCode",
                table: "BioSessions");

            migrationBuilder.DropColumn(
                name: "FaceIdentityVerificationResultCode",
                table: "BioSessions");

            migrationBuilder.DropColumn(
                name: "EncryptedContentDigest",
                table: "BioSessionDataBlobs");

            migrationBuilder.DropColumn(
                name: "EncryptedContentLength",
                table: "BioSessionDataBlobs");
        }
    }
}

/*
 * Down reverts the FaceIdentityVerifications schema change. It first removes the FortFaceSessions
 * foreign key into BioSessionDataBlobs, then the DatavalidSessions table and the index on
 * PreparedFaceIdentityVerificationImageId. After that it drops the added columns from
 * Subscriptions, FortFaceSessions, BioSessions and BioSessionDataBlobs. The constraint and the
 * index are removed before the column they depend on.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    /// <inheritdoc />
    public partial class FaceIdentityVerifications : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This constraint is on PreparedFaceIdentityVerificationImageId, so it has to be
            // dropped before that column is dropped further down. The name ending in "~" must
            // match the stored constraint name exactly, or the drop fails.
            migrationBuilder.DropForeignKey(
                name: "FK_FortFaceSessions_BioSessionDataBlobs_PreparedFaceIdentityVe~",
                table: "FortFaceSessions");

            migrationBuilder.DropTable(
                name: "DatavalidSessions");

            // The index covers PreparedFaceIdentityVerificationImageId, so it is removed before
            // that column is.
            migrationBuilder.DropIndex(
                name: "IX_FortFaceSessions_PreparedFaceIdentityVerificationImageId",
                table: "FortFaceSessions");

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

            // Dropping these columns discards any stored digest and length values, and Down keeps
            // no copy of them.
            migrationBuilder.DropColumn(
                name: "EncryptedContentDigest",
                table: "BioSessionDataBlobs");

            migrationBuilder.DropColumn(
                name: "EncryptedContentLength",
                table: "BioSessionDataBlobs");
        }

    }
}

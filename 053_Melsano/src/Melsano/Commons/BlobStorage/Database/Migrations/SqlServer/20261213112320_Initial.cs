/*
 * Creates the same BlobStorage schema and four tables on SQL Server: Contents, Uploads, Records
 * and Segments. Byte columns use varbinary(max), text uses nvarchar, and dates use datetime2,
 * which stores no offset and so relies on the entities writing UTC. Up orders the tables so that
 * each foreign key target exists first, and Down drops them in the reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.Commons.BlobStorage.Database.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every table below is created in this schema.
            migrationBuilder.EnsureSchema(
                name: "BlobStorage");

            // Must exist before Records, which references it.
            migrationBuilder.CreateTable(
                name: "Contents",
                schema: "BlobStorage",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Value = table.Column<byte[]>(type: "varbinary(max)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Contents", x => x.Id);
                });

            // Must exist before Segments, which references it.
            migrationBuilder.CreateTable(
                name: "Uploads",
                schema: "BlobStorage",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Folder = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: false),
                    Name = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    ExpirationUtc = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Uploads", x => x.Id);
                });

            // Folder and Name limits match the entity's 128 and 256.
            migrationBuilder.CreateTable(
                name: "Records",
                schema: "BlobStorage",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Folder = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: false),
                    Name = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    ContentId = table.Column<int>(type: "int", nullable: false),
                    Digest = table.Column<string>(type: "nvarchar(40)", maxLength: 40, nullable: false),
                    Length = table.Column<long>(type: "bigint", nullable: false),
                    DateCreatedUtc = table.Column<DateTime>(type: "datetime2", nullable: false),
                    DateModifiedUtc = table.Column<DateTime>(type: "datetime2", nullable: true),
                    DateDeletedUtc = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Records", x => x.Id);
                    // With Restrict, a content row cannot be deleted while any record points at
                    // it.
                    table.ForeignKey(
                        name: "FK_Records_Contents_ContentId",
                        column: x => x.ContentId,
                        principalSchema: "BlobStorage",
                        principalTable: "Contents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "Segments",
                schema: "BlobStorage",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    UploadId = table.Column<int>(type: "int", nullable: false),
                    Number = table.Column<int>(type: "int", nullable: false),
                    Content = table.Column<byte[]>(type: "varbinary(max)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Segments", x => x.Id);
                    // Deleting an upload also deletes its segments.
                    table.ForeignKey(
                        name: "FK_Segments_Uploads_UploadId",
                        column: x => x.UploadId,
                        principalSchema: "BlobStorage",
                        principalTable: "Uploads",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Indexes the foreign key used to find the records of a content row.
            migrationBuilder.CreateIndex(
                name: "IX_Records_ContentId",
                schema: "BlobStorage",
                table: "Records",
                column: "ContentId");

            // Lets deleted records be found by their deletion date.
            migrationBuilder.CreateIndex(
                name: "IX_Records_DateDeletedUtc",
                schema: "BlobStorage",
                table: "Records",
                column: "DateDeletedUtc");

            // Uniqueness applies only to rows whose DateDeletedUtc is null, so soft-deleted
            // records never block a new live record with the same folder and name.
            migrationBuilder.CreateIndex(
                name: "IX_Records_Folder_Name",
                schema: "BlobStorage",
                table: "Records",
                columns: new[] { "Folder", "Name" },
                unique: true,
                filter: "\"DateDeletedUtc\" IS NULL");

            // Indexes the foreign key used to read an upload's segments.
            migrationBuilder.CreateIndex(
                name: "IX_Segments_UploadId",
                schema: "BlobStorage",
                table: "Segments",
                column: "UploadId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropped first because it holds the foreign key to Contents.
            migrationBuilder.DropTable(
                name: "Records",
                schema: "BlobStorage");

            // Dropped before Uploads because of its foreign key.
            migrationBuilder.DropTable(
                name: "Segments",
                schema: "BlobStorage");

            // No table references it once Records is gone.
            migrationBuilder.DropTable(
                name: "Contents",
                schema: "BlobStorage");

            // Dropped last because Segments referenced it.
            migrationBuilder.DropTable(
                name: "Uploads",
                schema: "BlobStorage");
        }
    }
}

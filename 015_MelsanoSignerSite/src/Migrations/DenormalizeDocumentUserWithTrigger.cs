/*
 * EF Core migration that copies each document's status code and last update time onto its
 * DocumentUsers rows and keeps them current through a SQL Server AFTER UPDATE trigger on
 * Documents. Up drops the UserId index, adds both columns as nullable, then creates the trigger.
 * The trigger fires whenever StatusCode or UpdateDateUtc appears in an UPDATE, joins every row in
 * the inserted set, and skips documents whose IsDeleted is 1. Existing rows keep null until their
 * document is next updated.
 */
namespace Melsano.Signer.Site.Migrations;

using System;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20260826172956_DenormalizeDocumentUserWithTrigger")]
public class DenormalizeDocumentUserWithTrigger : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropIndex(
                name: "IX_DocumentUsers_UserId",
                table: "DocumentUsers");

        // At most three characters, and nullable so existing rows need no default.
        migrationBuilder.AddColumn<string>(
            name: "DocumentStatusCode",
            table: "DocumentUsers",
            type: "nvarchar(3)",
            maxLength: 3,
            nullable: true);

        migrationBuilder.AddColumn<DateTime>(
           name: "DocumentUpdateDateUtc",
           table: "DocumentUsers",
           type: "datetime2",
           nullable: true);

        // Cria o trigger que mantém as duas colunas sincronizadas
        migrationBuilder.Sql(@"
				CREATE TRIGGER TR_Documents_SyncDocumentUsers
				ON Documents
				AFTER UPDATE
				AS
				SET NOCOUNT ON;
				IF UPDATE(StatusCode) OR UPDATE(UpdateDateUtc)
				    UPDATE du
				    SET du.[DocumentStatusCode]    = i.[StatusCode],
				        du.[DocumentUpdateDateUtc] = i.[UpdateDateUtc]
				    FROM [DocumentUsers] du
				    INNER JOIN inserted i ON du.[DocumentId] = i.[Id]
				    WHERE i.[IsDeleted] = 0;
			");
    }

    /// <summary>
    /// The trigger goes first, so no update on Documents writes into columns that are about to be
    /// dropped.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Remove o trigger
        migrationBuilder.Sql(
			@"IF OBJECT_ID('TR_Documents_SyncDocumentUsers', 'TR') IS NOT NULL DROP TRIGGER TR_Documents_SyncDocumentUsers;");


        // SQL Server refuses to drop a column that an index still uses, so this runs before
        // DropColumn and is guarded to run only when the index exists.
        migrationBuilder.Sql(@"
				IF EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_DocumentUsers_UserId_DocumentStatusCode_DocumentUpdateDateUtc' AND object_id = OBJECT_ID('DocumentUsers'))
					DROP INDEX IX_DocumentUsers_UserId_DocumentStatusCode_DocumentUpdateDateUtc ON DocumentUsers;
			");

        migrationBuilder.DropColumn(
            name: "DocumentStatusCode",
            table: "DocumentUsers");

        migrationBuilder.DropColumn(
            name: "DocumentUpdateDateUtc",
            table: "DocumentUsers");

        // Restores the single-column index that Up removed.
        migrationBuilder.CreateIndex(
            name: "IX_DocumentUsers_UserId",
            table: "DocumentUsers",
            column: "UserId");
    }
}

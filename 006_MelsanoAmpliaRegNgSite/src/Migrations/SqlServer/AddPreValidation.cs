/*
 * Schema migration for SQL Server that adds pre-validation, liveness and face-authentication
 * tracking columns, mostly on Orders, plus email-related columns, a new IdentifierEmailAddresses
 * table and email indexes. Up first adds every column, then backfills the normalized alternative
 * email with raw SQL, then creates the table and indexes. Down undoes this in the opposite
 * direction: it drops the table and indexes before the columns they depend on. Each non-nullable
 * column added to an existing table carries a default, so rows already present get a value when
 * the column appears.
 */
using System;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
	public partial class AddPreValidation : Migration
	{
		/// <summary>
		/// Order matters here: NormalizedAlternativeEmailAddress must be added before the UPDATE
		/// that fills it and before the index built on it.
		/// </summary>
		protected override void Up(MigrationBuilder migrationBuilder)
		{
			migrationBuilder.AddColumn<string>(
				name: "PreValidationLivenessTypeCode",
				table: "RootConfigurations",
				type: "nvarchar(8)",
				maxLength: 8,
				nullable: true);

			// SQL Server cannot add a NOT NULL column to a table that already has rows unless a
			// default is given, so existing orders start with a count of 0. The same rule covers
			// the other non-nullable counters and flags below.
			migrationBuilder.AddColumn<int>(
				name: "FaceAuthenticationCount",
				table: "Orders",
				type: "int",
				nullable: false,
				defaultValue: 0);

			migrationBuilder.AddColumn<DateTime>(
				name: "FaceAuthenticationDateUtc",
				table: "Orders",
				type: "datetime2",
				nullable: true);

			migrationBuilder.AddColumn<int>(
				name: "FaceAuthenticationReleasedCount",
				table: "Orders",
				type: "int",
				nullable: false,
				defaultValue: 0);

			migrationBuilder.AddColumn<Guid>(
				name: "FaceAuthenticationSessionId",
				table: "Orders",
				type: "uniqueidentifier",
				nullable: true);

			migrationBuilder.AddColumn<bool>(
				name: "FaceAuthenticationSucceeded",
				table: "Orders",
				type: "bit",
				nullable: false,
				defaultValue: false);

			migrationBuilder.AddColumn<Guid>(
				name: "LivenessBioSubjectId",
				table: "Orders",
				type: "uniqueidentifier",
				nullable: true);

			migrationBuilder.AddColumn<DateTime>(
				name: "LivenessDateUtc",
				table: "Orders",
				type: "datetime2",
				nullable: true);

			migrationBuilder.AddColumn<int>(
				name: "LivenessReleasedSessionCount",
				table: "Orders",
				type: "int",
				nullable: false,
				defaultValue: 0);

			migrationBuilder.AddColumn<bool>(
				name: "PreValidationDocumentCaptured",
				table: "Orders",
				type: "bit",
				nullable: false,
				defaultValue: false);

			migrationBuilder.AddColumn<DateTime>(
				name: "PreValidationDocumentDateUtc",
				table: "Orders",
				type: "datetime2",
				nullable: true);

			// Left nullable with no default, so existing orders hold NULL here, while
			// PreValidationDocumentCaptured above is NOT NULL and starts at false.
			migrationBuilder.AddColumn<bool>(
				name: "PreValidationDocumentFaceMatched",
				table: "Orders",
				type: "bit",
				nullable: true);

			migrationBuilder.AddColumn<int>(
				name: "PreValidationDocumentMatchLevel",
				table: "Orders",
				type: "int",
				nullable: true);

			migrationBuilder.AddColumn<int>(
				name: "PreValidationIdCaptureSessionCount",
				table: "Orders",
				type: "int",
				nullable: false,
				defaultValue: 0);

			migrationBuilder.AddColumn<Guid>(
				name: "PreValidationIdCaptureSessionId",
				table: "Orders",
				type: "uniqueidentifier",
				nullable: true);

			migrationBuilder.AddColumn<bool>(
				name: "PreValidationPhotoCaptured",
				table: "Orders",
				type: "bit",
				nullable: false,
				defaultValue: false);

			migrationBuilder.AddColumn<string>(
				name: "NormalizedDestination",
				table: "OrderOtps",
				type: "nvarchar(200)",
				maxLength: 200,
				nullable: true);

			// A rowversion column is filled by SQL Server itself for every row, including existing
			// ones, so the empty default byte array is not what rows end up holding. The
			// rowVersion flag marks it as a concurrency token for EF Core.
			migrationBuilder.AddColumn<byte[]>(
				name: "RowVersion",
				table: "OrderOtps",
				type: "rowversion",
				rowVersion: true,
				nullable: false,
				defaultValue: new byte[0]);

			migrationBuilder.AddColumn<bool>(
				name: "EmailAddressVerified",
				table: "Holders",
				type: "bit",
				nullable: false,
				defaultValue: false);

			migrationBuilder.AddColumn<string>(
				name: "NormalizedAlternativeEmailAddress",
				table: "Holders",
				type: "nvarchar(200)",
				maxLength: 200,
				nullable: true);

			migrationBuilder.Sql(@"
				UPDATE ""Holders""
				SET ""NormalizedAlternativeEmailAddress"" = LTRIM(RTRIM(UPPER(""AlternativeEmailAddress"")))
			");

			migrationBuilder.AddColumn<bool>(
				name: "FromPreValidation",
				table: "HolderFiles",
				type: "bit",
				nullable: false,
				defaultValue: false);

			migrationBuilder.AddColumn<bool>(
				name: "DocumentFaceMatched",
				table: "EventData",
				type: "bit",
				nullable: true);

			migrationBuilder.AddColumn<int>(
				name: "DocumentMatchLevel",
				table: "EventData",
				type: "int",
				nullable: true);

			// Id has no database default, so the application must supply each Guid on insert.
			// EmailAddress is limited to 25 characters and Identifier to 200, so longer values are
			// rejected on insert.
			migrationBuilder.CreateTable(
				name: "IdentifierEmailAddresses",
				columns: table => new
				{
					Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
					CreateDate = table.Column<DateTime>(type: "datetime2", nullable: false),
					EmailAddress = table.Column<string>(type: "nvarchar(25)", maxLength: 25, nullable: false),
					Identifier = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false)
				},
				constraints: table =>
				{
					table.PrimaryKey("PK_IdentifierEmailAddresses", x => x.Id);
				});

			// Keeps the seeded configuration row in step with the model's seed data. The column
			// was just added as nullable, so the row already holds NULL.
			migrationBuilder.UpdateData(
				table: "RootConfigurations",
				keyColumn: "Id",
				keyValue: new Guid("a0000000-0000-0000-0000-000000000001"),
				column: "PreValidationLivenessTypeCode",
				value: null);

			// The filter leaves holders with no alternative address out of the index. This index
			// is not unique, so duplicate normalized addresses are still allowed.
			migrationBuilder.CreateIndex(
				name: "IX_Holders_NormalizedAlternativeEmailAddress",
				table: "Holders",
				column: "NormalizedAlternativeEmailAddress",
				filter: "\"NormalizedAlternativeEmailAddress\" IS NOT NULL");

			migrationBuilder.CreateIndex(
				name: "IX_Holders_NormalizedEmailAddress",
				table: "Holders",
				column: "NormalizedEmailAddress");

			// Unique, so each EmailAddress may appear in only one row, and inserting a duplicate
			// fails.
			migrationBuilder.CreateIndex(
				name: "IX_IdentifierEmailAddresses_EmailAddress",
				table: "IdentifierEmailAddresses",
				column: "EmailAddress",
				unique: true);

			// Non-unique composite index for lookups on EmailAddress and Identifier together.
			migrationBuilder.CreateIndex(
				name: "IX_IdentifierEmailAddresses_EmailAddress_Identifier",
				table: "IdentifierEmailAddresses",
				columns: new[] { "EmailAddress", "Identifier" });
		}

		/// <summary>
		/// Indexes are dropped before the columns, because SQL Server refuses to drop a column that
		/// an index still references. Everything this migration added is removed, including its
		/// data, so the email backfill needs no separate undo.
		/// </summary>
		protected override void Down(MigrationBuilder migrationBuilder)
		{
			migrationBuilder.DropTable(
				name: "IdentifierEmailAddresses");

			migrationBuilder.DropIndex(
				name: "IX_Holders_NormalizedAlternativeEmailAddress",
				table: "Holders");

			migrationBuilder.DropIndex(
				name: "IX_Holders_NormalizedEmailAddress",
				table: "Holders");

			migrationBuilder.DropColumn(
				name: "PreValidationLivenessTypeCode",
				table: "RootConfigurations");

			migrationBuilder.DropColumn(
				name: "FaceAuthenticationCount",
				table: "Orders");

			migrationBuilder.DropColumn(
				name: "FaceAuthenticationDateUtc",
				table: "Orders");

			migrationBuilder.DropColumn(
				name: "FaceAuthenticationReleasedCount",
				table: "Orders");

			migrationBuilder.DropColumn(
				name: "FaceAuthenticationSessionId",
				table: "Orders");

			migrationBuilder.DropColumn(
				name: "FaceAuthenticationSucceeded",
				table: "Orders");

			migrationBuilder.DropColumn(
				name: "LivenessBioSubjectId",
				table: "Orders");

			migrationBuilder.DropColumn(
				name: "LivenessDateUtc",
				table: "Orders");

			migrationBuilder.DropColumn(
				name: "LivenessReleasedSessionCount",
				table: "Orders");

			migrationBuilder.DropColumn(
				name: "PreValidationDocumentCaptured",
				table: "Orders");

			migrationBuilder.DropColumn(
				name: "PreValidationDocumentDateUtc",
				table: "Orders");

			migrationBuilder.DropColumn(
				name: "PreValidationDocumentFaceMatched",
				table: "Orders");

			migrationBuilder.DropColumn(
				name: "PreValidationDocumentMatchLevel",
				table: "Orders");

			migrationBuilder.DropColumn(
				name: "PreValidationIdCaptureSessionCount",
				table: "Orders");

			migrationBuilder.DropColumn(
				name: "PreValidationIdCaptureSessionId",
				table: "Orders");

			migrationBuilder.DropColumn(
				name: "PreValidationPhotoCaptured",
				table: "Orders");

			migrationBuilder.DropColumn(
				name: "NormalizedDestination",
				table: "OrderOtps");

			// Dropping this column also removes the concurrency token that EF Core used for
			// OrderOtps rows.
			migrationBuilder.DropColumn(
				name: "RowVersion",
				table: "OrderOtps");

			migrationBuilder.DropColumn(
				name: "EmailAddressVerified",
				table: "Holders");

			migrationBuilder.DropColumn(
				name: "NormalizedAlternativeEmailAddress",
				table: "Holders");

			migrationBuilder.DropColumn(
				name: "FromPreValidation",
				table: "HolderFiles");

			migrationBuilder.DropColumn(
				name: "DocumentFaceMatched",
				table: "EventData");

			// This is the last column added by Up; after this drop, EventData is back to its
			// earlier shape.
			migrationBuilder.DropColumn(
				name: "DocumentMatchLevel",
				table: "EventData");
		}
	}
}

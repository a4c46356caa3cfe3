/*
 * EF Core PostgreSQL migration that adds an Orders flags column and a DocumentValidations
 * expert-review column, then moves manual-approval marks to expert review for non-accepted
 * validations; Down restores the marks before dropping both columns.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using System;

using SpaEnum = Melsano.Spa.Engine.EnumEncoding;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
	public partial class AddOrderWaitingResourcesReasons : Migration
	{
		protected override void Up(MigrationBuilder migrationBuilder)
		{
			migrationBuilder.AddColumn<int>(
				name: "WaitingResourcesReasonsFlags",
				table: "Orders",
				type: "integer",
				nullable: false,
				defaultValue: 0);

			migrationBuilder.AddColumn<bool>(
				name: "RequiresExpertReview",
				table: "DocumentValidations",
				type: "boolean",
				nullable: false,
				defaultValue: false);

			// The status code is concatenated into the SQL text, so any single quote is doubled to
			// keep the string literal intact.
			string acceptedStatusCode = SpaEnum.GetCode(DocumentValidationStatus.Accepted)?.Replace("'", "''");

			// Accepted validations keep RequiresManualApproval; every other manually approved row
			// swaps to expert review.
			migrationBuilder.Sql(@"
				UPDATE ""DocumentValidations""
				SET ""RequiresManualApproval"" = '0',
					""RequiresExpertReview"" = '1'
				WHERE ""RequiresManualApproval"" = '1' AND ""StatusCode"" != '" + acceptedStatusCode + @"'
			", suppressTransaction: false);
		}

		protected override void Down(MigrationBuilder migrationBuilder)
		{
			// Runs before the column drop because it reads RequiresExpertReview to restore
			// RequiresManualApproval.
			migrationBuilder.Sql(@"
				UPDATE ""DocumentValidations""
				SET ""RequiresManualApproval"" = '1'
				WHERE ""RequiresExpertReview"" = '1'
			", suppressTransaction: false);

			migrationBuilder.DropColumn(
				name: "WaitingResourcesReasonsFlags",
				table: "Orders");

			migrationBuilder.DropColumn(
				name: "RequiresExpertReview",
				table: "DocumentValidations");
		}
	}
}

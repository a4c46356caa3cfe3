/*
 * Marks orders that already have a SAF search result as having passed the Saf validation step by
 * setting its bit in the flags column; Down clears it again.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
	[DbContext(typeof(Melsano.AmpliaRegNg.Site.Entities.SqlServerDbContext))]
	[Migration("20260205204945_AddSafFlagValidationStep")]
	public partial class AddSafFlagValidationStep : Migration {
		protected override void Up(MigrationBuilder migrationBuilder) {
			// The flag is computed in C# and spliced into the SQL as an integer literal.
			int safSearchFlag = OrderValidationSteps.Saf.ToFlag();

			// OR keeps other bits and is harmless to repeat: with flag 4, a stored 3 becomes 7.
			migrationBuilder.Sql(@$"
				UPDATE ""Orders""
				SET ""CompletedValidationStepsFlags"" = ""CompletedValidationStepsFlags"" | {safSearchFlag}
				WHERE ""SafSearchByQueryStorageId"" IS NOT NULL
			");
		}

		protected override void Down(MigrationBuilder migrationBuilder) {
			int safSearchFlag = OrderValidationSteps.Saf.ToFlag();

			// AND with the complement clears only this bit (7 back to 3), even on rows that had it
			// before Up.
			migrationBuilder.Sql(@$"
				UPDATE ""Orders""
				SET ""CompletedValidationStepsFlags"" = ""CompletedValidationStepsFlags"" & ~{safSearchFlag}
				WHERE ""SafSearchByQueryStorageId"" IS NOT NULL
			");
		}
	}
}

/*
 * Marks existing orders that already have a stored SAF search as having completed the SAF
 * search-result-selection validation step. Up ORs that step's flag into each matching order's
 * flags, and Down masks the same flag back out.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Api;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres;

public partial class AddSafFlagValidationStep : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        var safFlagValidationStep = OrderValidationSteps.SafSearchResultSelection.ToFlag();

        // The OR is idempotent, so rows that already carry the flag are unchanged, and other flag
        // bits are kept.
        migrationBuilder.Sql($@"
				UPDATE ""Orders""
				SET ""CompletedValidationStepsFlags"" = ""CompletedValidationStepsFlags"" | {safFlagValidationStep}
				WHERE ""SafSearchByQueryStorageId"" IS NOT NULL
			");
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        var safFlagValidationStep = OrderValidationSteps.SafSearchResultSelection.ToFlag();

        // AND with the complement clears only this step's bits and leaves the other completed-step
        // flags as they were.
        migrationBuilder.Sql($@"
				UPDATE ""Orders""
				SET ""CompletedValidationStepsFlags"" = ""CompletedValidationStepsFlags"" & ~{safFlagValidationStep}
				WHERE ""SafSearchByQueryStorageId"" IS NOT NULL
			");
    }
}

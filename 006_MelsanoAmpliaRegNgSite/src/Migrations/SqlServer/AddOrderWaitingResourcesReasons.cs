/*
 * Adds an order-level integer flags column and a document-validation expert-review flag, then
 * moves existing non-pending manual-approval validations over to expert review. Down copies that
 * flag back into the manual-approval flag before dropping both columns.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer;

[DbContext( typeof( SqlServerDbContext ) )]
[Migration( "20260306163847_AddOrderWaitingResourcesReasons" )]
public partial class AddOrderWaitingResourcesReasons : Migration {
	/// <inheritdoc />
	protected override void Up( MigrationBuilder migrationBuilder ) {
		// A non-null column needs a default for existing rows, so every current order starts with
		// no reasons set.
		migrationBuilder.AddColumn<int>(
			name: "WaitingResourcesReasonsFlags",
			table: "Orders",
			type: "int",
			nullable: false,
			defaultValue: 0 );

		migrationBuilder.AddColumn<bool>(
			name: "RequiresExpertReview",
			table: "DocumentValidations",
			type: "bit",
			nullable: false,
			defaultValue: false );

		// Define os RequiresExpertReview para as pendências já existentes.
		var statusCode = EnumEncoding.GetCode( DocumentValidationStatus.PendingManualApproval );
		// For example, a row with RequiresManualApproval = 1 whose status is not
		// PendingManualApproval becomes RequiresManualApproval = 0 and RequiresExpertReview = 1,
		// while rows in that status keep manual approval.
		migrationBuilder.Sql( $@"
				UPDATE ""DocumentValidations""
				SET ""RequiresManualApproval"" = '0',
					""RequiresExpertReview"" = '1'
				WHERE ""RequiresManualApproval"" = '1' AND ""StatusCode"" != '{statusCode}'
			" );
	}

	/// <inheritdoc />
	protected override void Down( MigrationBuilder migrationBuilder ) {
		var statusCode = EnumEncoding.GetCode( DocumentValidationStatus.PendingManualApproval );
		// This must run before the columns are dropped below, because it reads
		// RequiresExpertReview.
		migrationBuilder.Sql( $@"
				UPDATE ""DocumentValidations""
				SET ""RequiresManualApproval"" = '1'
				WHERE ""RequiresExpertReview"" = '1'
			" );

		migrationBuilder.DropColumn(
			name: "WaitingResourcesReasonsFlags",
			table: "Orders" );

		migrationBuilder.DropColumn(
			name: "RequiresExpertReview",
			table: "DocumentValidations" );
	}
}

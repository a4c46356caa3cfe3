using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.TelreTo.Site.Migrations.Postgres;

using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

// Collapses the FaceTec "Enrollment 3D" flow into the "Liveness 3D (FaceTec)" flow:
// legacy ENRL3D sessions are now stored as LVNS3D (`FaceTecSessions`.`TypeCode`).
[DbContext(typeof(PostgresDbContext))]
[Migration("20260616193518_CollapseFaceTecEnrollmentIntoLiveness3d")]
public partial class CollapseFaceTecEnrollmentIntoLiveness3d: Migration
{
	protected override void Up(MigrationBuilder migrationBuilder)
	{
		// Identifiers are double-quoted because PostgreSQL lowercases unquoted names; running it
		// again changes nothing, since no ENRL3D rows remain.
		migrationBuilder.Sql(@"
				UPDATE ""FaceTecSessions""
				SET ""TypeCode"" = 'LVNS3D'
				WHERE ""TypeCode"" = 'ENRL3D';
			");
	}

	/// <summary>
	/// Converted rows cannot be told apart from sessions created as LVNS3D, so there is nothing to
	/// restore.
	/// </summary>
	protected override void Down(MigrationBuilder migrationBuilder)
	{
		// irreversible data migration
	}
}

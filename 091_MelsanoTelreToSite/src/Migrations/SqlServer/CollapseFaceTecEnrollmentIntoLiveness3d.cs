/*
 * Entity Framework migration for SQL Server that changes every FaceTecSessions row with TypeCode
 * ENRL3D to LVNS3D, touching data only, not schema.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Melsano.TelreTo.Site.Entities;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.SqlServer {
	[DbContext(typeof(SqlServerDbContext))]
	[Migration("20260616193507_CollapseFaceTecEnrollmentIntoLiveness3d")]
	public partial class CollapseFaceTecEnrollmentIntoLiveness3d : Migration {
		protected override void Up(MigrationBuilder migrationBuilder) {
			// Existing ENRL3D rows collapse into LVNS3D.
			migrationBuilder.Sql(@"
				UPDATE FaceTecSessions
				SET TypeCode = 'LVNS3D'
				WHERE TypeCode = 'ENRL3D';
			");
		}

		/// <summary>
		/// Rolling back does nothing, so the rows keep LVNS3D and former ENRL3D rows can no longer
		/// be told apart.
		/// </summary>
		protected override void Down(MigrationBuilder migrationBuilder) { }
	}
}

using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
	/// <inheritdoc />
	[DbContext(typeof(PostgresDbContext))]
	[Migration("20251013193209_AddedRegistrationAgentEnrollmentApproval")]
	public partial class AddedRegistrationAgentEnrollmentApproval : Migration
    {
    }
}

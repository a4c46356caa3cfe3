using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Melsano.AmpliaRegNg.Site.Entities;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
/// <inheritdoc />
[DbContext(typeof(PostgresDbContext))]
	[Migration("20260812230406_AddedRegistrationAgentReportTransaction")]
	public partial class AddedRegistrationAgentReportTransaction : Migration
	{
	}
}

using Microsoft.EntityFrameworkCore;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
	[DbContext(typeof(PostgresDbContext))]
	[Migration("20250723151641_SslCertificateTypeRegistrationSchemeIdentifier")]
	public partial class SslCertificateTypeRegistrationSchemeIdentifier : Migration
	{
	}
}

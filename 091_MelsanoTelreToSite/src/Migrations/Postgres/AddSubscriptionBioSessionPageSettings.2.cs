using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.TelreTo.Site.Migrations.Postgres;

/// <inheritdoc />
[DbContext(typeof(Melsano.TelreTo.Site.Entities.PostgresDbContext))]
[Migration("20260429201545_AddSubscriptionBioSessionPageSettings")]
public partial class AddSubscriptionBioSessionPageSettings : Migration
{
}

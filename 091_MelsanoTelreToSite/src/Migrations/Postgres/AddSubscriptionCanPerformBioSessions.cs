using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Melsano.TelreTo.Site.Entities;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(PostgresDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20260331140213_AddSubscriptionCanPerformBioSessions")]
    public partial class AddSubscriptionCanPerformBioSessions : Migration
    {
    }
}

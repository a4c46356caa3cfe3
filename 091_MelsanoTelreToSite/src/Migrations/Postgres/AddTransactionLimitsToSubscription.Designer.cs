using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20260518172945_AddTransactionLimitsToSubscription")]
    public partial class AddTransactionLimitsToSubscription : Migration
    {
    }
}

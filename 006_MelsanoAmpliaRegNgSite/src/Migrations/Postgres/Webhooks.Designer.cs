#pragma warning disable 1591

using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20240706162205_Webhooks")]
    public partial class Webhooks : Migration
    {
        public Webhooks()
        {
        }
    }
}

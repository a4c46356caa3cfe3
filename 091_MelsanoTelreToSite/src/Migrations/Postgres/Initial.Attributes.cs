using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Melsano.TelreTo.Site.Entities;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20221208135439_Initial")]
    public partial class Initial : Migration { }
}

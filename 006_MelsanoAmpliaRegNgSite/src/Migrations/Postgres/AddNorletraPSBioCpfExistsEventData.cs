using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Melsano.AmpliaRegNg.Site.Entities;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20260310151222_AddNorletraPSBioCpfExistsEventData")]
    public partial class AddNorletraPSBioCpfExistsEventData : Migration
    {
    }
}

using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Melsano.AmpliaRegNg.Site.Entities;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    ///<inheritdoc />
    [DbContext (typeof(PostgresDbContext))]
    [Migration("20251024145126_AddedOrderWasEverPending")]
    public partial class AddedOrderWasEverPending : Migration {
    }
}

using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(Melsano.AmpliaRegNg.Site.Entities.PostgresDbContext))]
    [Migration("20260225164210_AddOrderIgnoreAutomaticSafMatch")]
    public partial class AddOrderIgnoreAutomaticSafMatch : Migration
    {
    }
}

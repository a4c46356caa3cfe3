#pragma warning disable CS1591

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    [DbContext(typeof(Melsano.AmpliaRegNg.Site.Entities.SqlServerDbContext))]
    [Migration("20260323151236_UpdateBrazilOrderHolderHasCnhToNullable")]
    public partial class UpdateBrazilOrderHolderHasCnhToNullable : Migration
    {
    }
}

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Melsano.AmpliaRegNg.Site.Entities;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    /// <inheritdoc />
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20260323151316_UpdateBrazilOrderHolderHasCnhToNullable")]
    public partial class UpdateBrazilOrderHolderHasCnhToNullable : Migration
    {
    }
}

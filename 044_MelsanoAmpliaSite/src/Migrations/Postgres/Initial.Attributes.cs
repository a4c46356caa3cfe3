using Melsano.Amplia.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable
namespace Melsano.Amplia.Site.Migrations.Postgres
{
  [DbContext(typeof (PostgresDbContext))]
  [Migration("20230103201357_Initial")]
  public partial class Initial : Migration
  {
  }
}

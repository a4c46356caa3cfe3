#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer;

[DbContext(typeof(SqlServerDbContext))]
[Migration("20260310151145_AddNorletraPSBioCpfExistsEventData")]
public partial class AddNorletraPSBioCpfExistsEventData : Migration
{
}

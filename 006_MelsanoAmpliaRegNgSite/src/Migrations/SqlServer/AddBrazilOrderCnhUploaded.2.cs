#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer;

/// <inheritdoc />
[DbContext(typeof(SqlServerDbContext))]
[Migration("20260401163536_AddBrazilOrderCnhUploaded")]
public partial class AddBrazilOrderCnhUploaded : Migration
{
}

using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20250714183853_Spa5_0")]
    public partial class Spa5_0 : Migration
    {
    }
}

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Melsano.AmpliaRegNg.Site.Entities;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    /// <inheritdoc />
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20260109191338_RemoveDeviceLatLonRequirement")]
    public partial class RemoveDeviceLatLonRequirement : Migration
    {
    }
}

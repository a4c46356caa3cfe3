using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.SqlServer
{
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20260717213444_AddBioSessionGeolocationSettings")]
    public partial class AddBioSessionGeolocationSettings : Migration
    {
    }
}

using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore.Metadata;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.SqlServer
{
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20260326204014_AddBioIdentifications")]
    public partial class AddBioIdentifications : Migration
    {
    }
}

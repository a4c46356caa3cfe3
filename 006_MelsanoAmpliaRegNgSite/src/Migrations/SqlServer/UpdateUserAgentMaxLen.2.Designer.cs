using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using RT.Comb;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20260316184518_UpdateUserAgentMaxLen")]
    public partial class UpdateUserAgentMaxLen : Migration
    {
    }
}

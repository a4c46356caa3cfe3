using System.CodeDom.Compiler;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Melsano.TelreTo.Site.Entities;
#nullable disable

namespace Melsano.TelreTo.Site.Migrations.SqlServer
{
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20260903143944_AddSystemVersionToSessions")]
    public partial class AddSystemVersionToSessions : Migration
    {
    }
}

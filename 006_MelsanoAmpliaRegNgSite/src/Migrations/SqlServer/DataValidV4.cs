using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer {

    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20250730002446_DataValidV4")]
    public partial class DataValidV4 : Migration {
    }
}

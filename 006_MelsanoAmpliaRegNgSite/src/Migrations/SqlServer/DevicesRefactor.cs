using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(Melsano.AmpliaRegNg.Site.Entities.SqlServerDbContext))]
    [Migration("20220811210313_DevicesRefactor")]
    public partial class DevicesRefactor : Migration
    {
    }
}

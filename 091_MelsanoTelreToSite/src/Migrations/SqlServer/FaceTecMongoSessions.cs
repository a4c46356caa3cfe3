using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(Melsano.TelreTo.Site.Entities.SqlServerDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20251027131301_FaceTecMongoSessions")]
    public partial class FaceTecMongoSessions : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}

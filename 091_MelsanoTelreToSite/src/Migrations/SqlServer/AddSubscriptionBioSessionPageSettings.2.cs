#nullable disable

using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(SqlServerDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20260429201519_AddSubscriptionBioSessionPageSettings")]
    public partial class AddSubscriptionBioSessionPageSettings : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}

using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(global::Melsano.AmpliaRegNg.Site.Entities.SqlServerDbContext))]
    [Migration("20251205024031_AddedOrderOtp")]
    public partial class AddedOrderOtp : Migration
    {
    }
}

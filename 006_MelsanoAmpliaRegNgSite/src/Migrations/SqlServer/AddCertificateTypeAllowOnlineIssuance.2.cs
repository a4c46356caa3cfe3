using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    [DbContext(typeof(Entities.SqlServerDbContext))]
    [Migration("20261027184416_AddCertificateTypeAllowOnlineIssuance")]
    public partial class AddCertificateTypeAllowOnlineIssuance : Migration
    {
    }
}

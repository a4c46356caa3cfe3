using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    [DbContext(typeof(Entities.PostgresDbContext))]
    [Migration("20261027184459_AddCertificateTypeAllowOnlineIssuance")]
    public partial class AddCertificateTypeAllowOnlineIssuance : Migration
    {
    }
}

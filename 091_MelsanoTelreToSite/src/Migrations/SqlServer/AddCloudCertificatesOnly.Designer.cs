using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.SqlServer
{
    public partial class AddCloudCertificatesOnly : Migration
    {
    }
}

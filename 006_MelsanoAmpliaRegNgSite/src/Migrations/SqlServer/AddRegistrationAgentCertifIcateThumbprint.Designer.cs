using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20260619145357_AddRegistrationAgentCertifIcateThumbprint")]
    public partial class AddRegistrationAgentCertifIcateThumbprint : Migration
    {
    }
}

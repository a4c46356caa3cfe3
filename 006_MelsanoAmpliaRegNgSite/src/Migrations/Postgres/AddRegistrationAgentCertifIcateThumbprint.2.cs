#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    public partial class AddRegistrationAgentCertifIcateThumbprint : Migration
    {
    }
}

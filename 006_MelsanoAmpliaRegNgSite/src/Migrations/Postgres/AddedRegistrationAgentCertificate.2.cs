using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    /// <inheritdoc />
    [DbContext(typeof(Melsano.AmpliaRegNg.Site.Entities.PostgresDbContext))]
    [Migration("20251015144640_AddedRegistrationAgentCertificate")]
    public partial class AddedRegistrationAgentCertificate : Migration
    {
    }
}

using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1861 // Avoid constant arrays as arguments

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    /// <inheritdoc />
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20251023194741_AddedAllowCertificationAuthorityConfirmation")]
    public partial class AddedAllowCertificationAuthorityConfirmation : Migration
    {
    }
}

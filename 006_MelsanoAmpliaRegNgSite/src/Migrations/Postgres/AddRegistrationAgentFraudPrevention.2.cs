using Melsano.AmpliaRegNg.Api.Models;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    /// <inheritdoc />
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20260326145615_AddRegistrationAgentFraudPrevention")]
    public partial class AddRegistrationAgentFraudPrevention : Migration
    {
    }
}

using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Melsano.AmpliaRegNg.Site.Entities;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    [DbContext(typeof(Melsano.AmpliaRegNg.Site.Entities.PostgresDbContext))]
    [Migration("20260205205022_AddSafFlagValidationStep")]
    public partial class AddSafFlagValidationStep : Migration
    {
    }
}

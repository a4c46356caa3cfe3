#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Melsano.AmpliaRegNg.Site.Entities;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20260730214751_AddOrderVideoIdentificationWaivedCriteriaAcceptance")]
    public partial class AddOrderVideoIdentificationWaivedCriteriaAcceptance : Migration
    {
    }
}

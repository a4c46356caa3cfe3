using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    /// <inheritdoc />
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20260331120425_AddBioEnrollmentBatchesCsv")]
    public partial class AddBioEnrollmentBatchesCsv : Migration
    {
    }
}

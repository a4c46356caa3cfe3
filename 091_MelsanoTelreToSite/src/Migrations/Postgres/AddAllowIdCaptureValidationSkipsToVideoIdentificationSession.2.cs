#nullable disable

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using RT.Comb;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Melsano.TelreTo.Site.Migrations.Postgres;

[DbContext(typeof(Melsano.TelreTo.Site.Entities.PostgresDbContext))]
[Migration("20260729212625_AddAllowIdCaptureValidationSkipsToVideoIdentificationSession")]
public partial class AddAllowIdCaptureValidationSkipsToVideoIdentificationSession : Migration
{
}

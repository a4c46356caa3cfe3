using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using NpgsqlTypes;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20260718002806_FaceTecIdScanImprovements")]
    public partial class FaceTecIdScanImprovements : Migration
    {
    }
}

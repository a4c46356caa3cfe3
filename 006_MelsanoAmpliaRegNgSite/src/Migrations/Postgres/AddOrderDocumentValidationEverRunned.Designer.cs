using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20260428235702_AddOrderDocumentValidationEverRunned")]
    public partial class AddOrderDocumentValidationEverRunned : Migration
    {
    }
}

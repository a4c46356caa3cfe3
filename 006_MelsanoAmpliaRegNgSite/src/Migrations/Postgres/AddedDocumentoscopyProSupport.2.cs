using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20250924001400_AddedDocumentoscopyProSupport")]
    public partial class AddedDocumentoscopyProSupport : Migration
    {
    }
}

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    /// <inheritdoc />
    [DbContext(typeof(Entities.PostgresDbContext))]
    [Migration("20261006164759_AddOrderOriginalIssueType")]
    public partial class AddOrderOriginalIssueType : Migration
    {
    }
}

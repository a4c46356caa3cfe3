using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    public partial class AddDailyReport : Migration
    {
        public AddDailyReport()
        {
        }
    }
}

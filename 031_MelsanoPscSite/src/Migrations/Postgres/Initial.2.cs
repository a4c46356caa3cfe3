using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Melsano.Psc.Site.Entities;

namespace Melsano.Psc.Site.Migrations.Postgres
{
    public partial class Initial : Migration {
    }
}

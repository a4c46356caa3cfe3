using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.Postgres {
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20260616193518_CollapseFaceTecEnrollmentIntoLiveness3d")]
    public partial class CollapseFaceTecEnrollmentIntoLiveness3d : Migration {
    }
}

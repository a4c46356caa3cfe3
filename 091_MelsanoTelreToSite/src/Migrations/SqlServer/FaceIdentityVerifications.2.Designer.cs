using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.TelreTo.Site.Migrations.SqlServer;

[DbContext(typeof(SqlServerDbContext))]
[Migration("20251001205352_FaceIdentityVerifications")]
public partial class FaceIdentityVerifications : Migration {
}

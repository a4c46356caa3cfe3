namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer;

#nullable disable

using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

[DbContext(typeof(SqlServerDbContext))]
[Migration("20251013193140_AddedRegistrationAgentEnrollmentApproval")]
public partial class AddedRegistrationAgentEnrollmentApproval : Migration {
}

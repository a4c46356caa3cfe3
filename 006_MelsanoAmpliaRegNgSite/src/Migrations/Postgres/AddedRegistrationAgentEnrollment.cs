using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres;

/// <summary>
/// Enrollment of registration agents.
/// </summary>
public partial class AddedRegistrationAgentEnrollment : Migration
{
}

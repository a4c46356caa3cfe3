/*
 * Declares an Entity Framework Core migration for the SQL Server context; EF Core orders
 * migrations by the id in the Migration attribute.
 */
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20260812230314_AddedRegistrationAgentReportTransaction")]
    public partial class AddedRegistrationAgentReportTransaction : Migration
    {
        /// <summary>
        /// Empty parameterless constructor, which runs no setup of its own.
        /// </summary>
        public AddedRegistrationAgentReportTransaction()
        {
        }
    }
}

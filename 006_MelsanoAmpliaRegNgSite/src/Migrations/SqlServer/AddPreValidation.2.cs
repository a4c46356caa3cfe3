#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    using Melsano.AmpliaRegNg.Site.Entities;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20260929135125_AddPreValidation")]
    public partial class AddPreValidation : Migration
    {
    }
}

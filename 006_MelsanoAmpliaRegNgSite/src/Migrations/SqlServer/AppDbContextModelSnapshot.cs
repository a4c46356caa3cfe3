/*
 * Declares the Entity Framework Core model snapshot for the SQL Server context, with warnings for
 * unused variables and obsolete members turned off.
 */
#pragma warning disable 219, 612, 618
#nullable disable

using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Newtonsoft.Json;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    [DbContext(typeof(SqlServerDbContext))]
    internal partial class AppDbContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// The empty constructor adds no state of its own.
        /// </summary>
        public AppDbContextModelSnapshot()
        {
        }
    }
}

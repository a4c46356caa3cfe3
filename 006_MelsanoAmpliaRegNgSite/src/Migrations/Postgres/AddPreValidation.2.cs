/*
 * Registers an Entity Framework Core migration for the Postgres database context, identified by
 * its timestamped migration id through the DbContext and Migration attributes.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.Postgres
{
    [DbContext(typeof(Melsano.AmpliaRegNg.Site.Entities.PostgresDbContext))]
    [Migration("20260929135208_AddPreValidation")]
    public partial class AddPreValidation : Migration
    {
        /// <summary>
        /// Adds no setup beyond the base Migration constructor.
        /// </summary>
        public AddPreValidation()
        {
        }
    }
}

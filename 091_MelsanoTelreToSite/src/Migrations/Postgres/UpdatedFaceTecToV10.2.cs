/*
 * Declares an EF Core migration whose attributes bind it to PostgresDbContext and give the id that
 * EF Core records when the migration is applied.
 */
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20260615142227_UpdatedFaceTecToV10")]
    public partial class UpdatedFaceTecToV10 : Migration
    {
        /// <summary>
        /// Empty, so creating this migration does nothing beyond what the base Migration
        /// constructor does.
        /// </summary>
        public UpdatedFaceTecToV10()
        {
        }
    }
}

/*
 * Declares an Entity Framework Core migration class deriving from Migration, whose body here is
 * only an empty public parameterless constructor.
 */
namespace Melsano.TelreTo.Site.Migrations.SqlServer
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;
    using Melsano.TelreTo.Site.Entities;

    public partial class AddSubscriptionCanPerformBioSessions : Migration
    {
        public AddSubscriptionCanPerformBioSessions()
        {
        }
    }
}

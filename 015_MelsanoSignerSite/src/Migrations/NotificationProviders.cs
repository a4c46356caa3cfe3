/*
 * Declares an Entity Framework Core migration class with a parameterless constructor.
 */
namespace Melsano.Signer.Site.Migrations
{
    using Microsoft.EntityFrameworkCore.Migrations;

    public partial class NotificationProviders : Migration
    {
        /// <summary>
        /// The body is empty, so construction does only what Migration's constructor does.
        /// </summary>
        public NotificationProviders()
        {
            
        }
    }
}

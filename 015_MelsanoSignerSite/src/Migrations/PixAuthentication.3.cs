using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.Signer.Site.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20210623154747_PixAuthentication")]
    public partial class PixAuthentication : Migration
    {
        /// <summary>
        /// Left empty; the migration identity comes from the attributes above, and its steps live
        /// in the other partial.
        /// </summary>
        public PixAuthentication()
        {
        }
    }
}

using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.Signer.Site.Migrations
{
    public partial class PixAuthentication : Migration
    {
        /// <summary>
        /// Left empty; the migration identity comes from the attributes of the partial in
        /// PixAuthentication.cs, and its steps live in the other partials.
        /// </summary>
        public PixAuthentication()
        {
        }
    }
}

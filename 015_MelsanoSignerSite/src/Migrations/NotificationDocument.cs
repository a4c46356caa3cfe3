using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Melsano.Signer.Site.Migrations
{
    /// <inheritdoc />
    public partial class NotificationDocument : Migration
    {
        
    }
}

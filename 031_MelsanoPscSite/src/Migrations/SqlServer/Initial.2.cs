using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.Psc.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class Initial : Migration
    {
    }
}

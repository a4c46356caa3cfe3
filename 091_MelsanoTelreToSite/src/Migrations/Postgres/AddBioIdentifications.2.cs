using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    /// <inheritdoc />
    public partial class AddBioIdentifications : Migration
    {
    }
}

#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class RemoveDeviceLatLonRequirement : Migration
    {
    }
}

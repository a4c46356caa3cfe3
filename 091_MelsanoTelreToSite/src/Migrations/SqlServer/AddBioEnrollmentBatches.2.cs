namespace Melsano.TelreTo.Site.Migrations.SqlServer
{
    using Microsoft.EntityFrameworkCore.Migrations;

    /// <inheritdoc />
    public partial class AddBioEnrollmentBatches : Migration
    {
    }
}

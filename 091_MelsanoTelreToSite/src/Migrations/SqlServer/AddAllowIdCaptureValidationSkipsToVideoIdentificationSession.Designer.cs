using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20260729212545_AddAllowIdCaptureValidationSkipsToVideoIdentificationSession")]
    public partial class AddAllowIdCaptureValidationSkipsToVideoIdentificationSession : Migration
    {
    }
}

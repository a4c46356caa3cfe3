using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(Melsano.TelreTo.Site.Entities.SqlServerDbContext))]
    [Migration("20260805232440_AddInvoiceWasReprocessed")]
    public partial class AddInvoiceWasReprocessed : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}

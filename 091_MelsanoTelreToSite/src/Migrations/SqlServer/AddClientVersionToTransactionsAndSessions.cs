/*
 * Adds a nullable ClientVersion text column to the Transaction and AccountSession tables on SQL
 * Server as an Entity Framework Core migration, bound to SqlServerDbContext by its attribute.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Melsano.TelreTo.Site.Entities;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.SqlServer {
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20260911135848_AddClientVersionToTransactionsAndSessions")]
    public partial class AddClientVersionToTransactionsAndSessions : Migration {
        protected override void Up(MigrationBuilder mb) {
            // Being nullable, the column needs no default, so existing rows simply hold null after
            // the migration runs.
            mb.AddColumn<string>(name: "ClientVersion", table: "Transaction", type: "nvarchar(max)", nullable: true);

            mb.AddColumn<string>(name: "ClientVersion", table: "AccountSession", type: "nvarchar(max)", nullable: true);
        }
    }
}

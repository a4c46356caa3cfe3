/*
 * Up gives the RowVersion column of Orders and OrderOtps an empty byte array as its default, and
 * Down removes that default again.
 */
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.PostgresModel
{
    /// <summary>
    /// The orders' and order OTPs' row versions start empty (PostgreSQL generates none; a new order or OTP
    /// could not be saved without it).
    /// </summary>
    [DbContext(typeof(PostgresDbContext))]
    [Migration("20261213223500_RowVersionDefaults")]
    public partial class RowVersionDefaults : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both tables get the identical change, applied one after the other in the same way.
            foreach (var table in new[] { "Orders", "OrderOtps" })
            {
                // The old* arguments repeat the current type and row-version flag, so the default
                // is the only thing this call changes.
                migrationBuilder.AlterColumn<byte[]>(
                    name: "RowVersion",
                    table: table,
                    type: "bytea",
                    rowVersion: true,
                    nullable: false,
                    defaultValue: new byte[0],
                    oldClrType: typeof(byte[]),
                    oldType: "bytea",
                    oldRowVersion: true);
            }
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            foreach (var table in new[] { "Orders", "OrderOtps" })
            {
                // Leaving out defaultValue restores the column without a default, and
                // oldDefaultValue records the empty default being removed.
                migrationBuilder.AlterColumn<byte[]>(
                    name: "RowVersion",
                    table: table,
                    type: "bytea",
                    rowVersion: true,
                    nullable: false,
                    oldClrType: typeof(byte[]),
                    oldType: "bytea",
                    oldRowVersion: true,
                    oldDefaultValue: new byte[0]);
            }
        }
    }
}

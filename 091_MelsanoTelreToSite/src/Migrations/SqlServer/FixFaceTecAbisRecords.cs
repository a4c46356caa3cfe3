using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable MA0059 // Don't use digits in type name
namespace Melsano.TelreTo.Site.Migrations.SqlServer
#pragma warning restore MA0059 // Don't use digits in type name
{
    [DbContext(typeof(SqlServerDbContext))]
    [Migration("20260330123237_FixFaceTecAbisRecords")]
    public partial class FixFaceTecAbisRecords : Migration
    {
    }
}

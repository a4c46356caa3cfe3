#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    public partial class Webhooks : Migration
    {
    }
}

using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Newtonsoft.Json;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.SqlServer
{
    partial class AppDbContextModelSnapshot : ModelSnapshot
    {
    }
}

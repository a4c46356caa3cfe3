#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional
#pragma warning disable CA2214

using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace Melsano.TelreTo.Site.Migrations.Postgres
{
    public partial class AddBioEnrollmentBatches : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}

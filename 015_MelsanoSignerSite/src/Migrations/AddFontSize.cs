#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.Signer.Site.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20250515143253_AddFontSize")]
    public partial class AddFontSize : Migration
    {
    }
}
